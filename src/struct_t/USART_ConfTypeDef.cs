/*
 * Holds one serial port's settings and serializes them little-endian in a fixed order: four
 * one-byte settings, OutTime and PackTime, the AddrMask, Addr and WhiteList arrays as UInt16 each,
 * then the 4-byte BaudRate. APP_TransmitDef.Deserialize reads them back in the same order.
 */
namespace RS485_HUB.struct_t
{
    using System;
    using System.Linq;
    using System.IO;

    [Serializable]
    public class USART_ConfTypeDef
    {
        public byte OpenAddressValid;
        public byte Parity;
        public byte WordLength;
        public byte StopBite;
        public UInt16 OutTime;
        public UInt16 PackTime;
        /// <summary>
        /// The array lengths fix the block size at 12 bytes plus 2 per array entry, that is 12 + 2
        /// × (2 × MASK_LIST_SIZE + WHITE_LIST_SIZE). Replacing an array with one of another length
        /// changes the block size and shifts every later field when read back.
        /// </summary>
        public UInt16[] AddrMask = new UInt16[UtilParam.MASK_LIST_SIZE];
        public UInt16[] Addr = new UInt16[UtilParam.MASK_LIST_SIZE];
        public UInt16[] WhiteList = new UInt16[UtilParam.WHITE_LIST_SIZE];
        public UInt32 BaudRate;

        public byte[] Serialize()
        {
            using (MemoryStream m = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(m))
                {
                    writer.Write(this.OpenAddressValid);
                    writer.Write(this.Parity);
                    writer.Write(this.WordLength);
                    writer.Write(this.StopBite);
                    writer.Write(this.OutTime);
                    writer.Write(this.PackTime);
                    for (int i = 0; i < this.AddrMask.Length; i++)
                    {
                        writer.Write(this.AddrMask[i]);
                    }
                    for (int i = 0; i < this.Addr.Length; i++)
                    {
                        writer.Write(this.Addr[i]);
                    }
                    for (int i = 0; i < this.WhiteList.Length; i++)
                    {
                        writer.Write(this.WhiteList[i]);
                    }
                    writer.Write(this.BaudRate);
                }
                return m.ToArray();
            }
        }
    }
}
