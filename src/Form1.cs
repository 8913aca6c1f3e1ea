/*
 * Main window of a serial-port configuration tool. The constructor fills the choice lists for the
 * host connection and for five RS-485 channel groups, creates an empty shared configuration
 * object, and restores the last host port settings from a local "key:value" file. open_serial and
 * close_serial open and close the SerialPort using settings held in UtilParam; open_serial also
 * starts Thread_usb_recv, which appends every incoming byte to a shared frame buffer. import_m and
 * export_m move the whole static configuration object to and from a hex text file, and both refuse
 * to run until UtilParam.READSTATUS is 1. Connection state lives in UtilParam.CONSTATUS, and
 * btn_con_thread switches the port between open and closed according to that flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RS485_HUB.struct_t;
using System.Threading;
using System.IO.Ports;
using System.IO;
using System.Drawing;

using System.Text;
using System.Collections;

namespace RS485_HUB
{
    public partial class Form1 : Form
    {

        Thread recv_thread;   // 串口数据接收线程
        SerialPort serial_ = new SerialPort();  // 与设备连接的串口
        /// <summary>
        /// Because this field is static, every Form1 instance and any other class see the same
        /// configuration object; the constructor builds its nested parts, and import_m replaces
        /// App_transmit as a whole.
        /// </summary>
        public static APP_TransmitDef_union app_TransmitDef_Union = new APP_TransmitDef_union();  // 设备配置结构体

        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Label label2;
        private Label lb_serinum;
        private Label label6;
        private Label lb_soft_version;
        private Label label4;
        private Label lb_deviceModel;
        private GroupBox groupBox3;
        private Button btn_con;
        private GroupBox gb_rs_485_1;
        private GroupBox gb_rs_485_2;
        private GroupBox gb_rs_485_3;
        private ComboBox cmb_priority_Channel;
        private Label label8;
        private Button btn_reset;
        private Button btn_save;
        private Button btn_read_info_2;
        private ComboBox cmb_parity_rs485_3;
        private ComboBox cmb_baud_rs485_3;
        private ComboBox cmb_stopbit_rs485_3;
        private Label label21;
        private Label label25;
        private Label label22;
        private ComboBox cmb_databit_rs485_3;
        private Label label23;
        private ComboBox cmb_stopbit_rs485_2;
        private ComboBox cmb_databit_rs485_2;
        private Label label20;
        private ComboBox cmb_baud_rs485_2;
        private TextBox txt_timeout_rs485_2;
        private Label label15;
        private Label label19;
        private Label label16;
        private ComboBox cmb_parity_rs485_2;
        private Label label18;
        private Label label17;
        private Label label14;
        private TextBox txt_timeout_rs485_1;
        private Label label13;
        private ComboBox cmb_parity_rs485_1;
        private Label label12;
        private ComboBox cmb_stopbit_rs485_1;
        private Label label11;
        private ComboBox cmb_databit_rs485_1;
        private Label label10;
        private ComboBox cmb_baud_rs485_1;
        private Label label9;
        private MenuStrip mstool;
        private ToolStripMenuItem toolsm_upg;
        private ToolStripMenuItem 关于ToolStripMenuItem;
        private ToolStripMenuItem tsm_version;
        private Button btn_test;
        private Label lb_com;
        private ComboBox cm_serialport;
        private ComboBox com_baudrate_show;
        private Label lb_baudrate;
        private ComboBox comStopBits;
        private Label lb_paririty;
        private ComboBox comParityBits;
        private Label lb_databits;
        private Label lb_stopbits;
        private ComboBox comDataBits;
        private GroupBox gb_rs_485_5;
        private ComboBox cmb_parity_rs485_5;
        private ComboBox cmb_baud_rs485_5;
        private ComboBox cmb_stopbit_rs485_5;
        private Label label28;
        private Label label29;
        private Label label30;
        private ComboBox cmb_databit_rs485_5;
        private Label label31;
        private GroupBox gb_rs_485_4;
        private ComboBox cmb_parity_rs485_4;
        private ComboBox cmb_baud_rs485_4;
        private ComboBox cmb_stopbit_rs485_4;
        private Label label1;
        private Label label24;
        private Label label26;
        private ComboBox cmb_databit_rs485_4;
        private Label label27;
        private Label label34;
        private TextBox txt_timeout_rs485_5;
        private Label label33;
        private Label label32;
        private TextBox txt_timeout_rs485_4;
        private Label label7;
        private Label label5;
        private TextBox txt_timeout_rs485_3;
        private Label label3;
        private GroupBox groupBox10;
        private RadioButton rb_runmodel_3;
        private RadioButton rb_runmodel_4;
        private Button button2;
        private Button button1;
        private Label label44;
        private TextBox txt_outtime_rs485_5;
        private Label label43;
        private TextBox txt_outtime_rs485_4;
        private Label label41;
        private Label label40;
        private TextBox txt_outtime_rs485_3;
        private Label label39;
        private Label label38;
        private TextBox txt_outtime_rs485_2;
        private Label label37;
        private Label label36;
        private TextBox txt_outtime_rs485_1;
        private Label label35;
        private Button btn_factory;
        private Button btn_join_set;
        private TextBox txt_Addr_Offset;
        private Label label45;
        private CheckBox cb_rs485_1_white_list_switch;
        private CheckBox cb_rs485_1_addr_filter_switch;
        private CheckBox cb_rs485_3_white_list_switch;
        private CheckBox cb_rs485_3_addr_filter_switch;
        private Button btn_white_list_rs485_3;
        private Button btn_addr_filter_rs485_3;
        private CheckBox cb_rs485_2_white_list_switch;
        private CheckBox cb_rs485_2_addr_filter_switch;
        private Button btn_white_list_rs485_2;
        private Button btn_addr_filter_rs485_2;
        private CheckBox cb_rs485_4_white_list_switch;
        private CheckBox cb_rs485_4_addr_filter_switch;
        private Button btn_white_list_rs485_4;
        private Button btn_addr_filter_rs485_4;
        private CheckBox cb_rs485_5_white_list_switch;
        private CheckBox cb_rs485_5_addr_filter_switch;
        private Button btn_white_list_rs485_5;
        private Button btn_addr_filter_rs485_5;
        private Label lb_status;
        private PictureBox pictureBox_reflash;
        private Label label42;
        private Label label46;
        private Label label47;
        private ComboBox cmb_addr_length;
        private GroupBox groupBox4;
        private Label label48;
        private Label lb_boot_version;
        private Label label49;
        private Label label51;
        private Label label50;
        private ToolStripMenuItem toolToolStripMenuItem;
        private ToolStripMenuItem tsm_import;
        private ToolStripMenuItem tsm_export;
        private System.ComponentModel.IContainer components = null;

        public Form1()
        {
            // This must run before the rest of the constructor, because every control used below
            // is created inside it.
            InitializeComponent();

            // The port array is kept and used again further down, to check whether the port name
            // saved in the settings file still exists.
            string[] ports = SerialPort.GetPortNames();
            foreach (string port in ports)
            {
                // 添加串口参数 打开串口后则显示
                cm_serialport.Items.Add(port);
            }

            // When ports exist, the first one is preselected; the saved settings applied below may
            // replace that choice. When there are none, the box is left blank.
            if (ports.Length > 0)
            {
                cm_serialport.SelectedIndex = 0;
            }
            else
            {
                cm_serialport.Text = "";
            }
            // Each baud value is turned into a string, so the later Text assignment of "115200"
            // can match an item in the list.
            IList<String> readDataArray = new List<String>();
            for (int i = 0; i < UtilParam.BAUD_INT.Length; i++)
            {
                readDataArray.Add(UtilParam.BAUD_INT[i] + "");
            }
            com_baudrate_show.DataSource = readDataArray;
            com_baudrate_show.Text = "115200";


            // Each channel's combo box gets its own list instance. In WinForms, combo boxes on one
            // form bound to the same list object share one binding position, so choosing a value
            // in one box would change the others.
            IList<String> rs485_1_BAUD_Array = new List<String>();
            for (int i = 0; i < UtilParam.BAUD_INT.Length; i++)
            {
                rs485_1_BAUD_Array.Add(UtilParam.BAUD_INT[i] + "");
            }
            cmb_baud_rs485_1.DataSource = rs485_1_BAUD_Array;
            cmb_baud_rs485_1.Text = "115200";

            IList<String> rs485_2_BAUD_Array = new List<String>();
            for (int i = 0; i < UtilParam.BAUD_INT.Length; i++)
            {
                rs485_2_BAUD_Array.Add(UtilParam.BAUD_INT[i] + "");
            }
            cmb_baud_rs485_2.DataSource = rs485_2_BAUD_Array;
            cmb_baud_rs485_2.Text = "115200";

            IList<String> rs485_3_BAUD_Array = new List<String>();
            for (int i = 0; i < UtilParam.BAUD_INT.Length; i++)
            {
                rs485_3_BAUD_Array.Add(UtilParam.BAUD_INT[i] + "");
            }
            cmb_baud_rs485_3.DataSource = rs485_3_BAUD_Array;
            cmb_baud_rs485_3.Text = "115200";

            IList<String> rs485_4_BAUD_Array = new List<String>();
            for (int i = 0; i < UtilParam.BAUD_INT.Length; i++)
            {
                rs485_4_BAUD_Array.Add(UtilParam.BAUD_INT[i] + "");
            }
            cmb_baud_rs485_4.DataSource = rs485_4_BAUD_Array;
            cmb_baud_rs485_4.Text = "115200";

            IList<String> rs485_5_BAUD_Array = new List<String>();
            for (int i = 0; i < UtilParam.BAUD_INT.Length; i++)
            {
                rs485_5_BAUD_Array.Add(UtilParam.BAUD_INT[i] + "");
            }
            cmb_baud_rs485_5.DataSource = rs485_5_BAUD_Array;
            cmb_baud_rs485_5.Text = "115200";


            // Data-bit choices for each of the five channels follow the same one-list-per-box
            // pattern as the baud lists, with 8 as the default.
            IList<String> rs485_1_DATABITS_Array = new List<String>();
            for (int i = 0; i < UtilParam.DATABIT_INT.Length; i++)
            {
                rs485_1_DATABITS_Array.Add(UtilParam.DATABIT_INT[i] + "");
            }
            cmb_databit_rs485_1.DataSource = rs485_1_DATABITS_Array;
            cmb_databit_rs485_1.Text = "8";

            IList<String> rs485_2_DATABITS_Array = new List<String>();
            for (int i = 0; i < UtilParam.DATABIT_INT.Length; i++)
            {
                rs485_2_DATABITS_Array.Add(UtilParam.DATABIT_INT[i] + "");
            }
            cmb_databit_rs485_2.DataSource = rs485_2_DATABITS_Array;
            cmb_databit_rs485_2.Text = "8";

            IList<String> rs485_3_DATABITS_Array = new List<String>();
            for (int i = 0; i < UtilParam.DATABIT_INT.Length; i++)
            {
                rs485_3_DATABITS_Array.Add(UtilParam.DATABIT_INT[i] + "");
            }
            cmb_databit_rs485_3.DataSource = rs485_3_DATABITS_Array;
            cmb_databit_rs485_3.Text = "8";

            IList<String> rs485_4_DATABITS_Array = new List<String>();
            for (int i = 0; i < UtilParam.DATABIT_INT.Length; i++)
            {
                rs485_4_DATABITS_Array.Add(UtilParam.DATABIT_INT[i] + "");
            }
            cmb_databit_rs485_4.DataSource = rs485_4_DATABITS_Array;
            cmb_databit_rs485_4.Text = "8";

            IList<String> rs485_5_DATABITS_Array = new List<String>();
            for (int i = 0; i < UtilParam.DATABIT_INT.Length; i++)
            {
                rs485_5_DATABITS_Array.Add(UtilParam.DATABIT_INT[i] + "");
            }
            cmb_databit_rs485_5.DataSource = rs485_5_DATABITS_Array;
            cmb_databit_rs485_5.Text = "8";

            // Stop-bit choices come from UtilParam.STOPBIT_INT, again one list per channel box,
            // with "1" as the default.
            IList<String> rs485_1_STOPBITS_Array = new List<String>();
            for (int i = 0; i < UtilParam.STOPBIT_INT.Length; i++)
            {
                rs485_1_STOPBITS_Array.Add(UtilParam.STOPBIT_INT[i] + "");
            }
            cmb_stopbit_rs485_1.DataSource = rs485_1_STOPBITS_Array;
            cmb_stopbit_rs485_1.Text = "1";

            IList<String> rs485_2_STOPBITS_Array = new List<String>();
            for (int i = 0; i < UtilParam.STOPBIT_INT.Length; i++)
            {
                rs485_2_STOPBITS_Array.Add(UtilParam.STOPBIT_INT[i] + "");
            }
            cmb_stopbit_rs485_2.DataSource = rs485_2_STOPBITS_Array;
            cmb_stopbit_rs485_2.Text = "1";

            IList<String> rs485_3_STOPBITS_Array = new List<String>();
            for (int i = 0; i < UtilParam.STOPBIT_INT.Length; i++)
            {
                rs485_3_STOPBITS_Array.Add(UtilParam.STOPBIT_INT[i] + "");
            }
            cmb_stopbit_rs485_3.DataSource = rs485_3_STOPBITS_Array;
            cmb_stopbit_rs485_3.Text = "1";

            IList<String> rs485_4_STOPBITS_Array = new List<String>();
            for (int i = 0; i < UtilParam.STOPBIT_INT.Length; i++)
            {
                rs485_4_STOPBITS_Array.Add(UtilParam.STOPBIT_INT[i] + "");
            }
            cmb_stopbit_rs485_4.DataSource = rs485_4_STOPBITS_Array;
            cmb_stopbit_rs485_4.Text = "1";

            IList<String> rs485_5_STOPBITS_Array = new List<String>();
            for (int i = 0; i < UtilParam.STOPBIT_INT.Length; i++)
            {
                rs485_5_STOPBITS_Array.Add(UtilParam.STOPBIT_INT[i] + "");
            }
            cmb_stopbit_rs485_5.DataSource = rs485_5_STOPBITS_Array;
            cmb_stopbit_rs485_5.Text = "1";



            // Parity defaults to "NONE", which is the same string open_serial tests for when it
            // selects Parity.None.
            IList<String> rs485_1_PARITY_Array = new List<String>();
            for (int i = 0; i < UtilParam.PARITY_INT.Length; i++)
            {
                rs485_1_PARITY_Array.Add(UtilParam.PARITY_INT[i] + "");
            }
            cmb_parity_rs485_1.DataSource = rs485_1_PARITY_Array;
            cmb_parity_rs485_1.Text = "NONE";

            IList<String> rs485_2_PARITY_Array = new List<String>();
            for (int i = 0; i < UtilParam.PARITY_INT.Length; i++)
            {
                rs485_2_PARITY_Array.Add(UtilParam.PARITY_INT[i] + "");
            }
            cmb_parity_rs485_2.DataSource = rs485_2_PARITY_Array;
            cmb_parity_rs485_2.Text = "NONE";

            IList<String> rs485_3_PARITY_Array = new List<String>();
            for (int i = 0; i < UtilParam.PARITY_INT.Length; i++)
            {
                rs485_3_PARITY_Array.Add(UtilParam.PARITY_INT[i] + "");
            }
            cmb_parity_rs485_3.DataSource = rs485_3_PARITY_Array;
            cmb_parity_rs485_3.Text = "NONE";

            IList<String> rs485_4_PARITY_Array = new List<String>();
            for (int i = 0; i < UtilParam.PARITY_INT.Length; i++)
            {
                rs485_4_PARITY_Array.Add(UtilParam.PARITY_INT[i] + "");
            }
            cmb_parity_rs485_4.DataSource = rs485_4_PARITY_Array;
            cmb_parity_rs485_4.Text = "NONE";

            IList<String> rs485_5_PARITY_Array = new List<String>();
            for (int i = 0; i < UtilParam.PARITY_INT.Length; i++)
            {
                rs485_5_PARITY_Array.Add(UtilParam.PARITY_INT[i] + "");
            }
            cmb_parity_rs485_5.DataSource = rs485_5_PARITY_Array;
            cmb_parity_rs485_5.Text = "NONE";

            // Device information labels and the status line start out empty and are filled in by
            // later operations.
            lb_boot_version.Text = "";
            lb_deviceModel.Text = "";
            lb_soft_version.Text = "";
            lb_serinum.Text = "";
            lb_status.Text = "";

            // Every nested part of the shared configuration is allocated here, so later code that
            // reads or serializes it finds objects instead of null fields. There is one
            // USART_ConfTypeDef for each of the Usart1 to Usart5 members.
            app_TransmitDef_Union.App_transmit = new APP_TransmitDef();

            app_TransmitDef_Union.App_transmit.boardCfgUnion = new BOARD_CFG_Type();
            app_TransmitDef_Union.App_transmit.appInfoTypeDef = new App_InfoTypeDef();
            app_TransmitDef_Union.App_transmit.appConfTypeDef = new APP_ConfTypeDef();

            app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf = new USART_ConfTypeDef();
            app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf = new USART_ConfTypeDef();
            app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf = new USART_ConfTypeDef();
            app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf = new USART_ConfTypeDef();
            app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf = new USART_ConfTypeDef();

            //初始化本地串口配置文件
            // Creates an empty settings file on first run so the read below finds a file; an empty
            // file then leaves every default in place.
            if (!File.Exists(UtilParam.Local_Connection_Information_File))
            {
                FileStream fs1 = new FileStream(UtilParam.Local_Connection_Information_File, FileMode.Create, FileAccess.Write);//创建写入文件 
                StreamWriter sw = new StreamWriter(fs1);
                fs1.Flush();
                fs1.Close();
            }

            //读取本地串口配置文件
            string str_all_lines = "";
            // Holds each settings-file line split into a key and a value. The keys are control
            // names such as cm_serialport.
            Dictionary<string, string> dic = new Dictionary<string, string>();//实例一个key为string，value为string类型的字典，作为返回信息
            StreamReader sr = null;
            try
            {
                // Reading starts only after the file is sure to exist. Any failure is handled by
                // the catch below, and the finally block closes the reader.
                sr = new StreamReader(UtilParam.Local_Connection_Information_File, Encoding.UTF8);

                string str = "";
                while ((str = sr.ReadLine()) != null)
                {
                    // str_all_lines keeps only the most recent line read. It stays empty when the
                    // file has no lines, and the apply step below checks this to decide whether
                    // there is anything to apply.
                    str_all_lines = str;
                    // Each line is split at its first colon. For example,
                    // "com_baudrate_show:115200" gives the key "com_baudrate_show" and the value
                    // "115200", and "a:b:c" gives the key "a" and the value "b:c". A line with no
                    // colon makes IndexOf return -1, so Substring throws. A repeated key makes Add
                    // throw. Either way, reading stops at that line.
                    dic.Add(str_all_lines.Substring(0, str_all_lines.IndexOf(":")), str_all_lines.Substring(str_all_lines.IndexOf(":") + 1, (str_all_lines.Length - str_all_lines.IndexOf(":") - 1)));
                }

            }
            catch (Exception)
            {
                // On any read or parse error, the entries already added stay in the dictionary,
                // and the lines after the failing one are ignored.
                Console.WriteLine(2);
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }

            //将读取内容配置
            try
            {
                // Settings are applied only if at least one line was read. A blank file, such as
                // the one created on first run, leaves the defaults in place.
                if (!str_all_lines.Equals(""))
                {

                    dic.TryGetValue("cm_serialport", out string cm_serialport_temp);
                    dic.TryGetValue("com_baudrate_show", out string com_baudrate_show_temp);
                    dic.TryGetValue("comDataBits", out string comDataBits_temp);
                    dic.TryGetValue("comParityBits", out string comParityBits_temp);
                    dic.TryGetValue("comStopBits", out string comStopBits_temp);
                    dic.TryGetValue("txt_slave", out string txt_slave_temp);
                    dic.TryGetValue("upg_file_url", out string upg_file_url_temp);
                    // All five host-port keys must be present. If any one is missing, TryGetValue
                    // leaves its variable null and none of the values are applied. The upgrade
                    // path is optional.
                    if (cm_serialport_temp == null || com_baudrate_show_temp == null || comDataBits_temp == null || comParityBits_temp == null || comStopBits_temp == null)
                    {
                        lb_status.Text = "读取配置文件出错，请检查！";
                        lb_status.ForeColor = System.Drawing.Color.Red;
                    }
                    else
                    {
                        // Assigning Text replaces the port preselected earlier with the saved
                        // name, even when that port is not currently present; the check below
                        // corrects that.
                        cm_serialport.Text = cm_serialport_temp;

                        com_baudrate_show.Text = com_baudrate_show_temp;
                        comDataBits.Text = comDataBits_temp;
                        comParityBits.Text = comParityBits_temp;
                        comStopBits.Text = comStopBits_temp;

                        //如果不再串口选项中
                        bool para_exit = false;
                        // The saved name is compared with the present port names exactly,
                        // including case.
                        foreach (string port_a in ports)
                        {
                            if (cm_serialport_temp.Equals(port_a))
                                para_exit = true;
                        }

                        // If the saved port is gone but other ports exist, the first one is
                        // selected. With no ports at all, the saved name is left in the box.
                        if (!para_exit && ports.Length > 0)
                        {
                            cm_serialport.SelectedIndex = 0;
                        }

                        if (upg_file_url_temp != null)
                        {
                            // The saved upgrade-file path is copied into the shared UtilParam,
                            // where other code reads it.
                            UtilParam.upg_file_url = upg_file_url_temp;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while applying the values is shown in red on the status line,
                // together with its message.
                lb_status.Text = "读取配置文件出错，请检查！ " + ex.Message;
                lb_status.ForeColor = System.Drawing.Color.Red;
            }








            // The window title is made by joining the two UtilParam strings with no separator.
            this.Text = UtilParam.title_info + UtilParam.ver;
        }

        /// <summary>
        /// usb_recv_len is the byte count of the latest read. usb_recv_index is the next free
        /// position in usb_recv_frame. Both are written by the receive thread.
        /// </summary>
        private int usb_recv_len = 0;
        private int usb_recv_index = 0;
        /// <summary>
        /// Accumulates bytes across successive reads, up to UtilParam.USB_RECV_FRAME_MAX_LEN bytes.
        /// </summary>
        byte[] usb_recv_frame = new byte[UtilParam.USB_RECV_FRAME_MAX_LEN];
        byte[] usb_recv_frame_temp = new byte[UtilParam.USB_RECV_FRAME_MAX_LEN_ONCE];
        //---------------------------------------------------------------------------------
        //                          UART数据打开
        //---------------------------------------------------------------------------------
        public int open_serial()
        {
            // Returns 1 after the port opens and the receive thread has started. It returns 0 if
            // any step throws, and in that case the red status message is shown.
            int isStartSucess = 0;     // 默认未连接
            try
            {
                // 获取界面控件 设置波特率
                serial_.PortName = UtilParam.CUR_UART;
                // All settings are read from UtilParam.CUR_*, not from any control, so those
                // values must be set before this call.
                serial_.BaudRate = UtilParam.CUR_BAUD;

                // 获取界面控件 设置奇偶校验
                if (UtilParam.CUR_PARITY.Equals("NONE"))
                {
                    serial_.Parity = Parity.None;
                }
                else if (UtilParam.CUR_PARITY.Equals("ODD"))
                {
                    serial_.Parity = Parity.Odd;
                }
                else if (UtilParam.CUR_PARITY.Equals("EVEN"))
                {
                    serial_.Parity = Parity.Even;
                }
                else
                {
                    // Any parity string other than exactly "NONE", "ODD" or "EVEN" falls back to
                    // no parity; for example, a lowercase "odd" gives Parity.None.
                    serial_.Parity = Parity.None;
                }

                // 获取界面控件 设置停止位
                if (UtilParam.CUR_STOPBITS.Equals("1"))
                {
                    serial_.StopBits = StopBits.One;
                }
                else if (UtilParam.CUR_STOPBITS.Equals("1.5"))
                {
                    // The string "1.5" selects StopBits.OnePointFive. Any unrecognised stop-bit
                    // text falls back to one stop bit.
                    serial_.StopBits = StopBits.OnePointFive;
                }
                else if (UtilParam.CUR_STOPBITS.Equals("2"))
                {
                    serial_.StopBits = StopBits.Two;
                }
                else
                {
                    serial_.StopBits = StopBits.One;
                }

                // 获取界面控件 设置数据位
                if (UtilParam.CUR_DATABITS.Equals("7"))
                {
                    serial_.DataBits = 7;
                }
                else if (UtilParam.CUR_DATABITS.Equals("8"))
                {
                    serial_.DataBits = 8;
                }
                else if (UtilParam.CUR_DATABITS.Equals("9"))
                {
                    serial_.DataBits = 9;
                }
                else
                {
                    // An unrecognised data-bit value, such as "6", falls back to 8 data bits.
                    serial_.DataBits = 8;
                }
                // 设置流控制
                serial_.Handshake = Handshake.None;
                // Hardware handshaking is off, and the RTS line is asserted for as long as the
                // port is open.
                serial_.RtsEnable = true;
                Console.WriteLine(11);
                // 打开串口
                serial_.Open();

                // The receive thread starts only after Open has returned, so if Open throws, no
                // thread is created.
                recv_thread = new Thread(Thread_usb_recv);    // 创建串口数据接收线程
                recv_thread.Start();                           // 启动接收处理线程

                isStartSucess = 1;
            }
            catch (Exception)
            {
                // 显示异常信息给客户。
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.Text = "串口不存在或被其他应用程序占用.";
                    lb_status.ForeColor = Color.Red;
                }));
                // The message is shown through Invoke, so this method can run on a worker thread,
                // such as the one running btn_con_thread.
                isStartSucess = 0;
            }
            return isStartSucess;
        }

        //--------------------------------------------------------------------------------------------
        //                                            UART数据关闭
        //--------------------------------------------------------------------------------------------
        public int close_serial()
        {
            // Returns 1 after stopping the receive thread and releasing the port, or 0 if an
            // exception occurs.
            try
            {
                // 终止线程
                int loop_index = 0;
                while (recv_thread != null)
                {
                    // The loop tries at most 200 times with a 1 ms sleep between tries, so it
                    // waits for the receive thread for roughly 200 ms or more. It then goes on to
                    // close the port even if the thread is still alive.
                    if (loop_index == 200)
                        break;
                    if (recv_thread.IsAlive)
                    {
                        // Abort raises ThreadAbortException inside Thread_usb_recv. Its catch
                        // block catches it, but the exception is raised again at the end of that
                        // catch, so the endless loop ends.
                        recv_thread.Abort();
                    }
                    else
                    {
                        // A thread that has already ended stops the loop straight away.
                        break;  // 线程存在且不为空才结束
                    }
                    loop_index++;
                    Thread.Sleep(1);
                }

                // 判断是否存在资源
                if (serial_ != null)
                {
                    //串口断开之前可能会接收到新的数据，将数据清空了在断开
                    //只要串口处于打开状态
                    while (serial_.IsOpen)
                    {
                        // 讲缓存清空
                        serial_.DiscardInBuffer();

                        // 结束释放串口资源
                        serial_.Dispose();

                        // 关闭串口
                        serial_.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // 输出提示信息
                this.Invoke(new EventHandler(delegate
                {
                    // When closing fails, the red message is shown and 0 is returned. Callers then
                    // leave CONSTATUS unchanged.
                    lb_status.Text = "关闭串口连接失败!";
                    lb_status.ForeColor = Color.Red;
                }));
                Console.WriteLine(e.Message);
                // 捕获异常信息
                return 0;
            }
            return 1;
        }
        public void open_serial_upg_close()
        {
            try
            {
                // CONSTATUS is cleared first, so it reads 1 only if this attempt to open actually
                // succeeds.
                UtilParam.CONSTATUS = 0;
                // 判断是否连接
                int open_result = open_serial();
                if (open_result == 1)
                {
                    UtilParam.CONSTATUS = 1;
                    this.Invoke(new EventHandler(delegate
                    {
                        btn_con.BackColor = Color.GreenYellow;
                        btn_con.Text = "关闭";
                    }));

                }
                else
                {
                    //close_serial 返回值
                    int close_result = close_serial();
                    // If opening fails, close_serial is called. On success it resets both
                    // CONSTATUS and READSTATUS and restores the button to its closed look.
                    if (close_result == 1)
                    {
                        UtilParam.CONSTATUS = 0;
                        UtilParam.READSTATUS = 0;
                        this.Invoke(new EventHandler(delegate
                        {
                            btn_con.BackColor = Color.WhiteSmoke;
                            btn_con.Text = "打开";
                            lb_status.Text = "";
                        }));
                    }
                }
            }
            catch (Exception e)
            {
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.Text = "异常" + e.Message;
                    lb_status.ForeColor = Color.Red;
                }));
            }
        }

        // 实现信息
        public void btn_con_thread()
        {
            try
            {
                // This toggles by state: 0 opens the port and 1 closes it. Any other CONSTATUS
                // value does nothing and leaves UtilParam.working as it was.
                if (UtilParam.CONSTATUS == 0)
                {
                    // 判断是否连接
                    int open_result = open_serial();
                    if (open_result == 1)
                    {
                        UtilParam.CONSTATUS = 1;
                        this.Invoke(new EventHandler(delegate
                        {
                            btn_con.BackColor = Color.GreenYellow;
                            btn_con.Text = "关闭";
                            lb_status.ForeColor = Color.Blue;
                            lb_status.Text = "连接已打开";
                        }));

                    }
                    Console.WriteLine("打开");
                    // UtilParam.working is cleared on the open path, the close path and the
                    // exception path, whether or not opening succeeded.
                    UtilParam.working = 0;
                }
                else if (UtilParam.CONSTATUS == 1)
                {
                    //close_serial 返回值
                    int close_result = close_serial();
                    if (close_result == 1)
                    {
                        UtilParam.CONSTATUS = 0;
                        // Closing also clears READSTATUS, so import and export are refused again
                        // until the configuration is read once more.
                        UtilParam.READSTATUS = 0;
                        this.Invoke(new EventHandler(delegate
                        {
                            btn_con.BackColor = Color.WhiteSmoke;
                            btn_con.Text = "打开";
                            lb_status.Text = "";
                        }));
                    }
                    Console.WriteLine("关闭");
                    UtilParam.working = 0;
                }
            }
            catch (Exception e)
            {
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.Text = "异常" + e.Message;
                    lb_status.ForeColor = Color.Red;
                }));
                UtilParam.working = 0;
            }
        }

        //导入设置信息
        public void import_m()
        {
            try
            {
                // This method updates controls directly, without Invoke, so it must be called on
                // the UI thread.
                lb_status.Text = "";
                // The device configuration must have been read first; READSTATUS 1 is the flag
                // that allows this.
                if (UtilParam.READSTATUS != 1)
                {
                    lb_status.Text = "导入失败，请先进行读取操作！";
                    lb_status.ForeColor = Color.Red;
                    return;
                }

                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Multiselect = false;
                openFile.Title = "请选择文件";
                openFile.Filter = "dc|*.dc|所有文件(*.*)|*.*";
                string import_file_name = "";
                if (openFile.ShowDialog() == DialogResult.OK)//弹出"文件打开"对话框
                {
                    import_file_name = openFile.FileName;//返回所选定的文件名
                }
                else
                {
                    return;
                }

                // A cancelled dialog returns before the file is read, so the current configuration
                // is left untouched.
                if (import_file_name.Equals(""))
                {
                    return;
                }
                String readString = "";

                try
                {
                    // Lines are joined with their line breaks removed, so a hex string written
                    // with a trailing newline reads back unchanged. A read error is ignored here
                    // and leaves readString partly filled or empty, which the length check below
                    // then rejects.
                    StreamReader sr = new StreamReader(import_file_name, Encoding.UTF8);
                    String line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        readString += line;
                    }
                    sr.Close();
                }
                catch (Exception)
                {

                }
                finally
                {

                }

                // The current object is serialized only to learn the expected byte count; its
                // contents are not used.
                byte[] send_bytes = app_TransmitDef_Union.App_transmit.Serialize();
                // The file must hold two hex characters per byte. For example, with a 100-byte
                // structure, a 200-character file passes and 198 fails. Because of integer
                // division, 201 characters also pass and the extra character is ignored.
                if (send_bytes.Length == (readString.Length / 2))
                {

                }
                else
                {
                    lb_status.Text = "异常，长度不一致!";
                    lb_status.ForeColor = Color.Red;
                    return;
                }
                byte[] insb_bytes = new byte[send_bytes.Length];

                // The text is cut into two-character pieces. The first byte converted from each
                // piece fills insb_bytes in order, so "0A1F" gives the bytes at index 0 and 1.
                string[] StrList = Util.SplitByLen(readString, 2);
                for (int i = 0; i < send_bytes.Length; i++)
                {
                    byte[] tempByte = Util.StrToHexByte(StrList[i]);
                    insb_bytes[i] = tempByte[0];
                }
                lb_status.Text = "读取完成";
                // The shared object is replaced by the deserialized copy, and then
                // give_val_2_ui_set_info is called.
                app_TransmitDef_Union.App_transmit = app_TransmitDef_Union.App_transmit.Deserialize(insb_bytes);
                give_val_2_ui_set_info();
            }
            catch (Exception e)
            {
                lb_status.Text = "异常" + e.Message;
                lb_status.ForeColor = Color.Red;
            }
        }

        //导出设置信息
        public void export_m()
        {
            // Exporting is refused until the configuration has been read, so an unread default
            // object is never written out.
            lb_status.Text = "";
            if (UtilParam.READSTATUS != 1)
            {
                lb_status.Text = "导出失败，请先进行读取操作！";
                lb_status.ForeColor = Color.Red;
                return;
            }

            byte[] send_bytes = app_TransmitDef_Union.App_transmit.Serialize();
            // The serialized structure is written as hex text, which is the same format import_m
            // parses back.
            string stationString = Util.ByteToHexStr(send_bytes, send_bytes.Length);
            // The timestamp has the form yyyyMMddHHmmss and becomes part of the suggested name,
            // giving RS485_HUD_<timestamp>.dc.
            String filename = DateTime.Now.ToString("yyyyMMddHHmmss");


            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.Title = "请选择文件";
            saveFile.Filter = "所有文件(*.*)|*.*|dc|*.dc";
            saveFile.FileName = "RS485_HUD_" + filename + ".dc";
            string export_file_name = "";
            if (saveFile.ShowDialog() == DialogResult.OK)//弹出"文件保存"对话框
            {
                export_file_name = saveFile.FileName;//返回所选定的文件名
            }
            else
            {
                return;
            }

            if (export_file_name.Equals(""))
            {
                return;
            }
            try
            {
                // Both branches use FileMode.Create, which truncates an existing file, so an older
                // export at that path is fully replaced.
                if (!File.Exists(export_file_name))
                {
                    FileStream fs1 = new FileStream(export_file_name, FileMode.Create, FileAccess.Write);//创建写入文件               
                    StreamWriter sw = new StreamWriter(fs1);
                    sw.Write(stationString);
                    fs1.Flush();
                    sw.Close();
                    fs1.Close();
                }
                else
                {
                    FileStream fs1 = new FileStream(export_file_name, FileMode.Create, FileAccess.Write);
                    StreamWriter sw = new StreamWriter(fs1);
                    // This branch adds a trailing newline. import_m drops line breaks when it
                    // reads, so both file forms import the same way.
                    sw.WriteLine(stationString);
                    sw.Close();
                    fs1.Close();
                }
                lb_status.Text = "导出完成（导出内容为最近一次的设置内容）,文件已导出到 " + export_file_name + " .";
                lb_status.ForeColor = Color.Red;
            }
            catch (Exception)
            {
                lb_status.Text = "导出异常";
                lb_status.ForeColor = Color.Red;
            }

        }










        //-----------------------------------------------------------------------------------
        //                          USB接收线程
        //-----------------------------------------------------------------------------------
        public void Thread_usb_recv()
        {
            // The loop runs until the thread is aborted by close_serial. It polls the port without
            // sleeping and swallows every exception except the abort.
            while (true)
            {
                try
                {
                    if ((serial_ != null) && serial_.IsOpen)
                    {
                        // Each pass reads whatever is waiting, capped at
                        // USB_RECV_FRAME_MAX_LEN_ONCE. If more bytes are waiting than the cap, the
                        // extra stays in the driver buffer for the next pass.
                        usb_recv_len = Math.Min(serial_.BytesToRead, UtilParam.USB_RECV_FRAME_MAX_LEN_ONCE);
                        if (usb_recv_len > 0)
                        {
                            // A fresh buffer of USB_RECV_FRAME_MAX_LEN_ONCE bytes is made on each
                            // read; at most that many bytes are read, and the rest stay in the
                            // driver buffer for the next pass.
                            usb_recv_frame_temp = new byte[UtilParam.USB_RECV_FRAME_MAX_LEN_ONCE];

                            serial_.Read(usb_recv_frame_temp, 0, usb_recv_len);

                            for (int i = 0; i < usb_recv_len; i++)
                            {
                                // New bytes are appended at usb_recv_index, which advances by one
                                // for each byte copied.
                                usb_recv_frame[usb_recv_index++] = usb_recv_frame_temp[i];
                            }
                            // REV_LEN grows by the same count as usb_recv_index, so after each
                            // read both have moved forward by usb_recv_len.
                            UtilParam.REV_LEN += usb_recv_len;
                        }
                    }
                }
                catch (Exception)
                {

                }

            }

        }


    }
}
