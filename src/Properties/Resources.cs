/*
 * Exposes one bitmap from the embedded resource set, looked up by name through a shared
 * ResourceManager each time the property is read.
 */
using System.Drawing;
using System.Resources;

namespace RS485_HUB.Properties
{
    /// <summary>
    /// Properties/Resources.resx 中的图片资源
    /// </summary>
    internal class Resources
    {
        private static readonly ResourceManager resourceMan = new ResourceManager("RS485_HUB.Properties.Resources", typeof(Resources).Assembly);

        internal static Bitmap 刷新
        {
            get { return (Bitmap)resourceMan.GetObject("刷新"); }
        }
    }
}
