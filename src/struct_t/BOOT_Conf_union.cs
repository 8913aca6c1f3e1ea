/*
 * Serializes a boot block as the board config's bytes followed by the raw data buffer of
 * UtilParam.CFG_NUM bytes, with no length prefix. para must be set before Serialize is called.
 */
namespace RS485_HUB.struct_t
{
    using System;
    using System.Linq;
    using System.IO;

    [Serializable]
    public class BOOT_Conf_union
    {
        public BOARD_CFG_Type para;
        public byte[]  data = new byte[UtilParam.CFG_NUM];

        public byte[] Serialize()
        {
            using (MemoryStream m = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(m))
                {
                    writer.Write(this.para.Serialize());
                    writer.Write(this.data);
                }
                return m.ToArray();
            }
        }
    }
}
