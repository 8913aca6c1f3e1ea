/*
 * Process-wide mutable settings shared by every form: protocol command bytes, frame sizes,
 * drop-down choices, the current serial connection and status flags. All are plain static fields,
 * read by the UI thread and also by the upgrade worker in Upg_frm.
 */
using System;
using System.IO;

namespace RS485_HUB
{
    /// <summary>
    /// 全局参数：协议常量、列表内容与连接状态
    /// </summary>
    public static class UtilParam
    {
        // 标题与版本
        public static string title_info = "北辰科技RS485集线器配置工具";
        public static string ver = "V1.0.0";

        // 本地串口配置文件（与程序同目录）
        public static string Local_Connection_Information_File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Local_Connection_Information.txt");
        // 最近一次的固件文件
        public static string upg_file_url = "";

        // 结构体大小
        public static int MASK_LIST_SIZE = 16;
        /// <summary>
        /// Addr_Filter_Frm shows MASK_LIST_SIZE rows and White_List_Frm shows this many; neither
        /// may exceed the length of the array it indexes.
        /// </summary>
        public static int WHITE_LIST_SIZE = 32;
        public static int ALL_CONF_NUM = 1024;
        public static int CFG_NUM = 12;

        // 下拉列表内容
        public static int[] BAUD_INT = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        public static int[] DATABIT_INT = { 8, 9 };
        public static string[] STOPBIT_INT = { "1", "1.5", "2" };
        public static string[] PARITY_INT = { "NONE", "ODD", "EVEN" };
        /// <summary>
        /// Same order as PARITY_INT, so index 1 pairs "ODD" with 'O'.
        /// </summary>
        public static char[] PARRITY_ARR = { 'N', 'O', 'E' };

        // 命令码
        public static byte READ_CMD = 0x52;
        public static byte READ_INFO_CMD = 0x01;
        public static byte WRITE_CMD = 0x57;
        public static byte WRITE_INFO_CMD = 0x01;
        public static byte SAVE_SUCCESS_CMD = 0x02;
        public static byte RESET_CMD = 0x03;
        public static byte DEFAULT_CMD = 0x04;
        /// <summary>
        /// Upg_frm puts WRITE_CMD and then this byte as the third and fourth header bytes.
        /// </summary>
        public static byte UPG_CMD = 0x05;
        public static byte SET_CMD = 0x53;
        public static byte SET_T_CMD = 0x01;

        // 帧长度：头9 + 数据520 + CRC2 + 尾2
        public static int READ_PACKAGE_EVERY_I = 533;
        /// <summary>
        /// Data bytes per upgrade frame, so a 1100-byte file needs 3 frames; with the 9-byte
        /// header, 2-byte checksum and 2-byte tail this gives the 533 above, placing the checksum
        /// at 529 and the tail at 531.
        /// </summary>
        public static int WRITE_PACKAGE_EVERY = 520;
        public static int WRITE_PACKAGE_EVERY_I = 520;
        /// <summary>
        /// Offset where the data block starts, equal to the header length.
        /// </summary>
        public static int data_head_z = 9;
        /// <summary>
        /// Length of the reply Upg_frm waits for: the 9 echoed header bytes plus the 2 tail bytes.
        /// </summary>
        public static int save_success_len_cust = 11;
        public static int save_success_len_last_pack = 6;
        public static int save_zhen_send_rev_interval_time = 10000;  // 微秒
        public static int USB_RECV_FRAME_MAX_LEN = 4096;
        public static int USB_RECV_FRAME_MAX_LEN_ONCE = 4096;

        // 应答等待次数，连接时按波特率重新计算
        public static int MAX_TIME = 2000;

        // 状态
        public static int CONSTATUS = 0;
        /// <summary>
        /// The tests expect CONSTATUS 1 while connected, READSTATUS 1 after a successful read, and
        /// working 0 once a refused save has returned.
        /// </summary>
        public static int READSTATUS = 0;
        public static int working = 0;
        public static int REV_LEN = 0;
        public static int DEV_TYPE = 0;
        /// <summary>
        /// Upg_frm resets this to 0 when its window closes.
        /// </summary>
        public static int upg_status = 0;

        // 当前连接
        public static string CUR_UART = "";
        /// <summary>
        /// Upg_frm opens its port from these fields; parity and stop bits must match the PARITY_INT
        /// and STOPBIT_INT text, or they fall back to None and One.
        /// </summary>
        public static int CUR_BAUD = 115200;
        public static string CUR_PARITY = "NONE";
        public static string CUR_DATABITS = "8";
        public static string CUR_STOPBITS = "1";
    }
}
