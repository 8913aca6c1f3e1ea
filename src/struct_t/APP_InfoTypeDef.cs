/*
 * Packs firmware identity data into bytes. The three byte arrays are written raw with no length
 * prefix, then the three cpu_id words as little-endian uint, giving 32 bytes while the arrays keep
 * their default sizes.
 */
namespace RS485_HUB.struct_t
{
    using System;
    using System.Linq;
    using System.IO;

    [Serializable]
    public class App_InfoTypeDef
    {
        public byte[] Version = new byte[4];
        public byte[] DeviceModel = new byte[12];
        public byte[] Date = new byte[4];
        public uint[] cpu_id = new uint[3];

        public byte[] Serialize()
        {
            using (MemoryStream m = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(m))
                {
                    writer.Write(this.Version);
                    writer.Write(this.DeviceModel);
                    writer.Write(this.Date);
                    // Writes each 4-byte word in index order, so cpu_id[0] comes first.
                    for (int i = 0; i < this.cpu_id.Length; i++)
                    {
                        writer.Write(this.cpu_id[i]);
                    }

                }
                return m.ToArray();
            }
        }
    }
}
