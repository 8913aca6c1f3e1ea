/*
 * Thin wrappers that pass an owner window to MessageBox.Show so the box opens over it, returning
 * the button the user pressed.
 */
using System.Windows.Forms;

namespace RS485_HUB
{
    /// <summary>
    /// 显示在所属窗口之上的消息框
    /// </summary>
    public static class MessageBoxEx
    {
        public static DialogResult Show(IWin32Window owner, string text)
        {
            return MessageBox.Show(owner, text);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption)
        {
            return MessageBox.Show(owner, text, caption);
        }
    }
}
