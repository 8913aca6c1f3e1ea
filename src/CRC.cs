/*
 * Computes a 16-bit checksum byte by byte, shifting each bit out least significant first; Upg_frm
 * applies it to the data block of every upgrade frame.
 */
namespace RS485_HUB
{
    /// <summary>
    /// CRC-16/MODBUS 校验（多项式 0xA001，初值 0xFFFF），低字节在前
    /// </summary>
    public static class CRC
    {
        public static byte[] CRC16(byte[] data)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < data.Length; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            // A result of 0x1234 gives {0x34, 0x12}, and empty input gives {0xFF, 0xFF}.
            return new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };
        }
    }
}
