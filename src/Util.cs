/*
 * Stateless helpers for byte order, hex text, string splitting, bit masks, short delays and
 * digit-only text boxes.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace RS485_HUB
{
    /// <summary>
    /// 通用工具方法
    /// </summary>
    public static class Util
    {
        // 4字节大端转 uint
        public static uint bytesTouInt2(byte[] b, int offset)
        {
            // Big-endian: bytes 12 34 56 78 starting at offset give 0x12345678, and offset + 3
            // must lie inside b.
            return (uint)(b[offset] << 24 | b[offset + 1] << 16 | b[offset + 2] << 8 | b[offset + 3]);
        }

        // 前 len 个字节转大写十六进制字符串，无分隔符
        public static string ByteToHexStr(byte[] bytes, int len)
        {
            string returnStr = "";
            for (int i = 0; i < len; i++)
            {
                // {0x0A, 0xFF} with len 2 gives "0AFF".
                returnStr += bytes[i].ToString("X2");
            }
            return returnStr;
        }

        // 按长度切分字符串
        public static string[] SplitByLen(string str, int len)
        {
            // Ceiling division: "ABCDE" with len 2 gives {"AB", "CD", "E"}, and an empty string
            // gives an empty array.
            string[] arr = new string[(str.Length + len - 1) / len];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = str.Substring(i * len, Math.Min(len, str.Length - i * len));
            }
            return arr;
        }

        // 十六进制字符串转字节数组
        public static byte[] StrToHexByte(string hexString)
        {
            // An odd length drops the last character, so "ABC" gives {0xAB}; a pair that is not
            // hex makes Convert.ToByte throw FormatException.
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }

        // 取字符串中的数字，没有则为0
        public static int change_str_to_num_int(string str)
        {
            // Only the first run of digits counts: "COM12" gives 12, and a run too large for int
            // gives 0.
            Match match = Regex.Match(str ?? "", "\\d+");
            int num;
            return match.Success && int.TryParse(match.Value, out num) ? num : 0;
        }

        // 设置或清除第 index 位（从1开始）
        public static byte set_bit(byte data, int index, bool flag)
        {
            // index 1 is bit 0, so set_bit(0x00, 3, true) gives 0x04.
            byte mask = (byte)(1 << (index - 1));
            return flag ? (byte)(data | mask) : (byte)(data & ~mask);
        }

        // 至少等待 us 微秒（按毫秒向上取整）
        public static void delayUs(int us)
        {
            // 1 µs sleeps 1 ms, 1500 µs sleeps 2 ms, and 0 sleeps 0 ms.
            Thread.Sleep((us + 999) / 1000);
        }

        // 只允许输入数字和控制键
        public static void Uint32_textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }
    }
}
