namespace RS485_HUB.struct_t
{
    using System;
    using System.Linq;
    using System.IO;

    [Serializable]
    public class BOARD_CFG_Type
    {
        public byte[] version = new byte[4];    // 版本信息 4字节
        public byte[] Date = new byte[4];  // 年月日
        public byte Reserved1;  // 保留字节
        public byte Reserved2;  // 保留字节
        public byte Reserved3;  // 保留字节
        public byte update_flag;    // 更新标志
        
        /// <summary>
        /// Twelve bytes while version and Date keep their default 4-byte length. Deserialize reads
        /// exactly this layout, so field order and sizes must stay as they are.
        /// </summary>
        public byte[] Serialize()
        {
            using (MemoryStream m = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(m))
                {
                    // A version or Date array of a different length changes the total and
                    // misaligns the read.
                    writer.Write(this.version);
                    writer.Write(this.Date);
                    writer.Write(this.Reserved1);
                    writer.Write(this.Reserved2);
                    writer.Write(this.Reserved3);
                    writer.Write(this.update_flag);
                }
                return m.ToArray();
            }
        }
    }
}
