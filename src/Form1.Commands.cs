/*
 * Collects serial-port settings from the form, validates them and sends six-byte command frames to
 * a device over serial_, one operation at a time. Click handlers run on the UI thread: they
 * validate input, set the shared busy flag UtilParam.working to 1 and start a worker thread, and a
 * second click while the flag is set only shows a warning or does nothing. Each worker thread
 * shown here builds its frame, zeroes the shared receive counters REV_LEN and usb_recv_index,
 * writes the frame, then waits and checks REV_LEN and usb_recv_frame. On every exit path, the
 * worker clears working and posts the result to lb_status through Invoke. Saving requires
 * READSTATUS to be 1, then copies settings for five serial channels, plus the priority channel,
 * address offset, run mode and address length, into app_TransmitDef_Union before its thread
 * starts. Closing the form closes the port, writes the connection settings to a text file and
 * kills the process.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.IO.Ports;

namespace RS485_HUB
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// 关闭串口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_test_Click(object sender, EventArgs e)
        {
            // Only closes the port. Unlike the other handlers, it neither reads nor changes
            // UtilParam.working.
            close_serial();
        }

        /// <summary>
        /// 连接串口点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_con_Click(object sender, EventArgs e)
        {
            // working is the shared busy flag: 1 means a started operation has not finished. In
            // that case this click is ignored without any status message.
            if (UtilParam.working == 1)
            {
                //上一个请求未处理完，请勿重复点击
            }
            else
            {
                UtilParam.working = 1;
                // The port name and line settings are copied into UtilParam before any check runs,
                // so they are already stored even when a check below rejects the input and
                // returns.
                UtilParam.CUR_UART = cm_serialport.Text;
                // Empty or non-numeric text leaves CUR_BAUD at 0, which the check below refuses.
                int.TryParse(com_baudrate_show.Text, out UtilParam.CUR_BAUD);
                UtilParam.CUR_PARITY = comParityBits.Text;
                UtilParam.CUR_DATABITS = comDataBits.Text;
                UtilParam.CUR_STOPBITS = comStopBits.Text;

                // The port name is checked before the baud rate, so an empty port is reported even
                // if the baud text is also invalid.
                if (UtilParam.CUR_UART.Equals(""))
                {
                    //串口号为空
                    UtilParam.working = 0;
                    // This handler already runs on the UI thread, where Invoke executes the
                    // delegate directly. The same status-update pattern is used from the worker
                    // threads.
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "串口不能为空值";
                        lb_status.ForeColor = Color.Red;
                    }));
                    // working is cleared here before returning, as in the baud-rate branch below.
                    return;
                }
                else if (UtilParam.CUR_BAUD == 0)
                {
                    //"波特率为空
                    UtilParam.working = 0;
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "波特率不能为空值";
                        lb_status.ForeColor = Color.Red;
                    }));
                    return;
                }

                //计算出超时时间
                UtilParam.MAX_TIME = 2000 - (UtilParam.CUR_BAUD / 1200) * 20;
                // MAX_TIME is the poll count used by the restart and factory-reset threads. It
                // drops by 20 for every whole 1200 baud, with integer division. At 9600 baud,
                // 9600/1200 = 8, so the result is 2000 - 160 = 1840. At 115200 baud, 96 * 20 =
                // 1920 gives 80, which this floor raises to 200. Every rate of 108000 or more ends
                // at 200.
                if (UtilParam.MAX_TIME < 200)
                {
                    UtilParam.MAX_TIME = 200;
                }
                // From here on, working stays 1 as far as this handler is concerned; it never
                // clears the flag after starting the thread.
                Thread thread = new Thread(btn_con_thread);
                thread.Start();
            }
        }

        /// <summary>
        /// 当窗体将退出的事件：
        /// 写入连接串口的配置信息
        /// 关闭线程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The port is closed before the settings file is written and before the process is
            // killed below.
            close_serial();

            //写入连接串口的配置信息
            try
            {
                // Six key:value lines separated by newlines, with the upgrade file path last. The
                // first five keys repeat the control names they come from.
                String con_information = "cm_serialport:" + cm_serialport.Text + "\n" +
                    "com_baudrate_show:" + com_baudrate_show.Text + "\n" +
                    "comDataBits:" + comDataBits.Text + "\n" +
                    "comParityBits:" + comParityBits.Text + "\n" +
                    "comStopBits:" + comStopBits.Text + "\n" +
                    "upg_file_url:" + UtilParam.upg_file_url;
                // FileMode.Create truncates an existing file, so both branches replace the whole
                // file. The branch for an existing file uses WriteLine and so ends the text with a
                // newline; the other does not.
                if (!File.Exists(UtilParam.Local_Connection_Information_File))
                {
                    FileStream file2 = new FileStream(UtilParam.Local_Connection_Information_File, FileMode.Create, FileAccess.Write);
                    StreamWriter streamWriter2 = new StreamWriter(file2);
                    streamWriter2.Write(con_information);
                    streamWriter2.Close();
                    file2.Flush();
                    file2.Close();
                }
                else
                {
                    FileStream file2 = new FileStream(UtilParam.Local_Connection_Information_File, FileMode.Create, FileAccess.Write);
                    StreamWriter streamWriter2 = new StreamWriter(file2);
                    streamWriter2.WriteLine(con_information);
                    streamWriter2.Close();
                    file2.Close();
                }
            }
            catch (Exception)
            {
                // The process is killed below, so the failure is shown in a message box, not on
                // the status line.
                MessageBoxEx.Show(this, "写入连接串口配置信息失败.", "温馨提示");
            }
            // Kill ends the process at once, including any worker thread still waiting on the
            // port, so nothing after this runs.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// 设备信息读取的点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_read_info_Click(object sender, EventArgs e)
        {
            // Unlike the enter-config, restart and factory-reset handlers, this one does not check
            // CONSTATUS before starting readInfo.
            if (UtilParam.working == 0)
            {
                // The status is set on the UI thread before the thread starts, so the progress
                // text appears immediately.
                lb_status.Text = "读取信息中...";
                lb_status.ForeColor = Color.Blue;
                UtilParam.working = 1;
                Thread thread = new Thread(readInfo);
                thread.Start();
            }
            else
            {
                lb_status.Text = "上一次操作未完成中，请勿重复点击!";
                lb_status.ForeColor = Color.Orange;
            }
        }

        /// <summary>
        /// 进入配置模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_join_set_Click(object sender, EventArgs e)
        {
            // CONSTATUS 0 means no connection is open; the request is refused before the busy flag
            // is read or set.
            if (UtilParam.CONSTATUS == 0)
            {
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.Text = "连接未打开";
                    lb_status.ForeColor = Color.Red;
                }));
                return;
            }
            if (UtilParam.working == 0)
            {
                // The flag is claimed before the thread is created, so a second click arriving
                // meanwhile takes the warning branch.
                UtilParam.working = 1;
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.Text ="进入配置模式中...";
                    lb_status.ForeColor = Color.Blue;
                }));
                Thread thread = new Thread(btn_join_set_thread);
                thread.Start();
            }
            else
            {
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.Text = "上一次操作为完成中，请勿重复点击!";
                    lb_status.ForeColor = Color.Orange;
                }));
            }
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_save_Click(object sender, EventArgs e)
        {
            lb_status.Text = "";
            // READSTATUS must equal 1 before any setting is collected; the message tells the user
            // to run a read first.
            if(UtilParam.READSTATUS!=1)
            {
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.Text = "保存失败，请先进行读取操作！";
                    lb_status.ForeColor = Color.Red;
                }));
                return;
            }
            lb_status.Text = "";
            // The busy flag is checked here but only set after every value has been parsed. A
            // validation error therefore leaves it at 0, and the user can correct the input and
            // retry.
            if (UtilParam.working == 0)
            {
                try
                {

                    // Each default is replaced by a Parse result before it is stored, because
                    // every empty field returns earlier.
                    uint v_baudrate = 115200;
                    byte v_wordlen = 8;
                    ushort v_timeout = 10;
                    ushort v_outtimer = 1000;

                    //串口1的波特率
                    if (cmb_baud_rs485_1.Text.Equals(""))
                    {
                        lb_status.Text = "串口1波特率不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口1数据位
                    if (cmb_databit_rs485_1.Text.Equals(""))
                    {
                        lb_status.Text = "串口1数据位不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口1超时时间
                    if (txt_timeout_rs485_1.Text.Equals(""))
                    {
                        lb_status.Text = "串口1超时时间不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口1等待响应时间
                    if (txt_outtime_rs485_1.Text.Equals(""))
                    {
                        lb_status.Text = "串口1等待响应时间不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    // Empty text has been rejected above, but non-numeric or out-of-range text
                    // still makes Parse throw. For example, byte.Parse("300") for the data bits
                    // throws, and the catch reports it as a generic assignment error.
                    v_baudrate = uint.Parse(cmb_baud_rs485_1.Text);
                    // Values go into app_TransmitDef_Union field by field as they are parsed. A
                    // failure on a later port returns with the earlier ports already updated.
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.BaudRate = v_baudrate;
                    v_wordlen = byte.Parse(cmb_databit_rs485_1.Text);
                    v_timeout = ushort.Parse(txt_timeout_rs485_1.Text);
                    v_outtimer = ushort.Parse(txt_outtime_rs485_1.Text);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.WordLength = v_wordlen;
                    // The stop-bit combo index is shifted by 2: index 0 stores 2 and index 1
                    // stores 3.
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.StopBite = (byte)((cmb_stopbit_rs485_1.SelectedIndex) + 2);
                    // Parity stores the entry of PARRITY_ARR at the selected index, narrowed to a
                    // byte, rather than the index itself. An exception from this lookup is
                    // reported by the catch below.
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.Parity = (byte)UtilParam.PARRITY_ARR[cmb_parity_rs485_1.SelectedIndex];
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.PackTime = v_timeout;
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.OutTime = v_outtimer;
                    byte addr_1 = 0;
                    // OpenAddressValid starts at 0 and packs two switches: bit 1 from the
                    // address-filter checkbox and bit 2 from the white-list checkbox, using
                    // Util.set_bit's bit numbering.
                    addr_1 = Util.set_bit(addr_1, 1, cb_rs485_1_addr_filter_switch.Checked);
                    addr_1 = Util.set_bit(addr_1, 2, cb_rs485_1_white_list_switch.Checked);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.OpenAddressValid = addr_1;
                    

                    //串口2的参数
                    uint v_baudrate_2 = 115200;
                    // Port 2 repeats port 1's emptiness checks and field mapping, writing into
                    // Usart2_Conf.
                    byte v_wordlen_2 = 8;
                    ushort v_timeout_2 = 10;
                    ushort v_outtimer_2 = 1000;

                    //串口2的波特率
                    if (cmb_baud_rs485_2.Text.Equals(""))
                    {
                        lb_status.Text = "串口2波特率不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口2数据位
                    if (cmb_databit_rs485_2.Text.Equals(""))
                    {
                        lb_status.Text = "串口2数据位不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口2超时时间
                    if (txt_timeout_rs485_2.Text.Equals(""))
                    {
                        lb_status.Text = "串口2超时时间不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口2等待响应时间
                    if (txt_outtime_rs485_2.Text.Equals(""))
                    {
                        lb_status.Text = "串口2等待响应时间不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    v_baudrate_2 = uint.Parse(cmb_baud_rs485_2.Text);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.BaudRate = v_baudrate_2;
                    v_wordlen_2 = byte.Parse(cmb_databit_rs485_2.Text);
                    v_timeout_2 = ushort.Parse(txt_timeout_rs485_2.Text);
                    v_outtimer_2 = ushort.Parse(txt_outtime_rs485_2.Text);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.WordLength = v_wordlen_2;
                    // Same index-plus-2 stop-bit mapping and PARRITY_ARR lookup as port 1.
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.StopBite = (byte)((cmb_stopbit_rs485_2.SelectedIndex) + 2);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.Parity = (byte)UtilParam.PARRITY_ARR[cmb_parity_rs485_2.SelectedIndex];
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.PackTime = v_timeout_2;
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.OutTime = v_outtimer_2;
                    byte addr_2 = 0;
                    // Same two-bit packing as port 1, taken from this port's own checkboxes.
                    addr_2 = Util.set_bit(addr_2, 1, cb_rs485_2_addr_filter_switch.Checked);
                    addr_2 = Util.set_bit(addr_2, 2, cb_rs485_2_white_list_switch.Checked);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.OpenAddressValid = addr_2;

                    //串口3的参数
                    uint v_baudrate_3 = 115200;
                    // Port 3 follows the same pattern, writing into Usart3_Conf.
                    byte v_wordlen_3 = 8;
                    ushort v_timeout_3 = 10;
                    ushort v_outtimer_3 = 1000;

                    //串口3的波特率
                    if (cmb_baud_rs485_3.Text.Equals(""))
                    {
                        lb_status.Text = "串口3波特率不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口3数据位
                    if (cmb_databit_rs485_3.Text.Equals(""))
                    {
                        lb_status.Text = "串口3数据位不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口3超时时间
                    if (txt_timeout_rs485_3.Text.Equals(""))
                    {
                        lb_status.Text = "串口3超时时间不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口3等待响应时间
                    if (txt_outtime_rs485_3.Text.Equals(""))
                    {
                        lb_status.Text = "串口3等待响应时间不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    v_baudrate_3 = uint.Parse(cmb_baud_rs485_3.Text);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.BaudRate = v_baudrate_3;
                    v_wordlen_3 = byte.Parse(cmb_databit_rs485_3.Text);
                    v_timeout_3 = ushort.Parse(txt_timeout_rs485_3.Text);
                    v_outtimer_3 = ushort.Parse(txt_outtime_rs485_3.Text);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.WordLength = v_wordlen_3;
                    // Stop bits and parity are mapped as for the other ports.
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.StopBite = (byte)((cmb_stopbit_rs485_3.SelectedIndex) + 2);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.Parity = (byte)UtilParam.PARRITY_ARR[cmb_parity_rs485_3.SelectedIndex];
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.PackTime = v_timeout_3;
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.OutTime = v_outtimer_3;
                    byte addr_3 = 0;
                    addr_3 = Util.set_bit(addr_3, 1, cb_rs485_3_addr_filter_switch.Checked);
                    addr_3 = Util.set_bit(addr_3, 2, cb_rs485_3_white_list_switch.Checked);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.OpenAddressValid = addr_3;

                    //串口4的参数
                    uint v_baudrate_4 = 115200;
                    // Port 4 follows the same pattern, writing into Usart4_Conf.
                    byte v_wordlen_4 = 8;
                    ushort v_timeout_4 = 10;
                    ushort v_outtimer_4 = 1000;

                    //串口4的波特率
                    if (cmb_baud_rs485_4.Text.Equals(""))
                    {
                        lb_status.Text = "串口4波特率不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口4数据位
                    if (cmb_databit_rs485_4.Text.Equals(""))
                    {
                        lb_status.Text = "串口4数据位不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口4超时时间
                    if (txt_timeout_rs485_4.Text.Equals(""))
                    {
                        lb_status.Text = "串口4超时时间不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口4等待响应时间
                    if (txt_outtime_rs485_4.Text.Equals(""))
                    {
                        lb_status.Text = "串口4等待响应时间不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    v_baudrate_4 = uint.Parse(cmb_baud_rs485_4.Text);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.BaudRate = v_baudrate_4;
                    v_wordlen_4 = byte.Parse(cmb_databit_rs485_4.Text);
                    v_timeout_4 = ushort.Parse(txt_timeout_rs485_4.Text);
                    v_outtimer_4 = ushort.Parse(txt_outtime_rs485_4.Text);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.WordLength = v_wordlen_4;
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.StopBite = (byte)((cmb_stopbit_rs485_4.SelectedIndex) + 2);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.Parity = (byte)UtilParam.PARRITY_ARR[cmb_parity_rs485_4.SelectedIndex];
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.PackTime = v_timeout_4;
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.OutTime = v_outtimer_4;
                    byte addr_4 = 0;
                    addr_4 = Util.set_bit(addr_4, 1, cb_rs485_4_addr_filter_switch.Checked);
                    addr_4 = Util.set_bit(addr_4, 2, cb_rs485_4_white_list_switch.Checked);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.OpenAddressValid = addr_4;

                    //串口5的参数
                    uint v_baudrate_5 = 115200;
                    // Port 5 follows the same pattern, writing into Usart5_Conf. After it, only
                    // device-wide settings remain.
                    byte v_wordlen_5 = 8;
                    ushort v_timeout_5 = 10;
                    ushort v_outtimer_5 = 1000;

                    //串口5的波特率
                    if (cmb_baud_rs485_5.Text.Equals(""))
                    {
                        lb_status.Text = "串口5波特率不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口5数据位
                    if (cmb_databit_rs485_5.Text.Equals(""))
                    {
                        lb_status.Text = "串口5数据位不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口5超时时间
                    if (txt_timeout_rs485_5.Text.Equals(""))
                    {
                        lb_status.Text = "串口5超时时间不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    //串口5等待响应时间
                    if (txt_outtime_rs485_5.Text.Equals(""))
                    {
                        lb_status.Text = "串口5等待响应时间不能为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }

                    v_baudrate_5 = uint.Parse(cmb_baud_rs485_5.Text);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.BaudRate = v_baudrate_5;
                    v_wordlen_5 = byte.Parse(cmb_databit_rs485_5.Text);
                    v_timeout_5 = ushort.Parse(txt_timeout_rs485_5.Text);
                    v_outtimer_5 = ushort.Parse(txt_outtime_rs485_5.Text);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.WordLength = v_wordlen_5;
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.StopBite = (byte)((cmb_stopbit_rs485_5.SelectedIndex) + 2);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.Parity = (byte)UtilParam.PARRITY_ARR[cmb_parity_rs485_5.SelectedIndex];
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.PackTime = v_timeout_5;
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.OutTime = v_outtimer_5;
                    byte addr_5 = 0;
                    addr_5 = Util.set_bit(addr_5, 1, cb_rs485_5_addr_filter_switch.Checked);
                    addr_5 = Util.set_bit(addr_5, 2, cb_rs485_5_white_list_switch.Checked);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.OpenAddressValid = addr_5;

                    //串口优先通道
                    byte v_pri_channel = 0;
                    // Only emptiness of the text is checked here; the value stored below comes
                    // from the selection, not from the text.
                    if (cmb_priority_Channel.Text.Equals(""))
                    {
                        lb_status.Text = "优先通道不能设置为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }
                    // The selected index is stored, so the order of the list items defines the
                    // channel numbers, starting from 0.
                    v_pri_channel = (byte)(cmb_priority_Channel.SelectedIndex);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Priority_Channel = v_pri_channel;

                    //地址偏移量
                    byte v_offset = 0;
                    int v_offset_t = 0;
                    if (txt_Addr_Offset.Text.Equals(""))
                    {
                        lb_status.Text = "地址偏移量不能设置为空!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }
                    // The text is parsed as int first, so values above 255 get their own message
                    // and the field is focused. For example, 300 stops here, while -1 passes this
                    // check and then fails byte.Parse below, reaching the generic catch.
                    v_offset_t = int.Parse(txt_Addr_Offset.Text);
                    if (v_offset_t > 255)
                    {
                        lb_status.Text = "地址偏移量设置不正确!";
                        lb_status.ForeColor = Color.Red;
                        txt_Addr_Offset.Select();
                        UtilParam.working = 0;
                        return;
                    }

                    // Parsing again as byte produces the value that is stored; the int result is
                    // only used for the range check.
                    v_offset = byte.Parse(txt_Addr_Offset.Text);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Addr_Offset = v_offset;

                    // Run mode 3 or 4 comes from two radio buttons. If neither is checked, the
                    // save stops with an error.
                    if (rb_runmodel_3.Checked)
                    {
                        app_TransmitDef_Union.App_transmit.appConfTypeDef.RunModel = 0x03;
                    }
                    else if (rb_runmodel_4.Checked)
                    {
                        app_TransmitDef_Union.App_transmit.appConfTypeDef.RunModel = 0x04;
                    }
                    else
                    {
                        lb_status.Text = "运行模式设置错误!";
                        lb_status.ForeColor = Color.Red;
                        UtilParam.working = 0;
                        return;
                    }
                    byte v_addr_length = 0;
                    // Address length has no empty-text check. Empty or non-numeric text throws
                    // here and is reported by the catch.
                    v_addr_length = byte.Parse(cmb_addr_length.Text);
                    app_TransmitDef_Union.App_transmit.appConfTypeDef.Address_length = v_addr_length;
                }
                catch (Exception)
                {
                    // The catch covers every Parse and lookup in the block above. working is reset
                    // so another attempt can start.
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "赋值异常";
                        lb_status.ForeColor = Color.Red;
                    }));
                    UtilParam.working = 0;
                    return;
                }
                // working is set only now, after all values are in app_TransmitDef_Union. This
                // handler does not clear it again.
                UtilParam.working = 1;
                lb_status.Text = "保存信息中...";
                lb_status.ForeColor = Color.Blue;
                Thread thread = new Thread(btn_save_thread);
                thread.Start();
            }
            else
            {
                lb_status.Text = "上一次操作未完成中，请勿重复点击!";
                lb_status.ForeColor = Color.Orange;
            }
        }


        /// <summary>
        /// 重启设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_reset_Click(object sender, EventArgs e)
        {
            // Same CONSTATUS guard as entering config mode, checked before the busy flag.
            if (UtilParam.CONSTATUS == 0)
            {
                lb_status.Text = "连接未打开,重启失败!";
                lb_status.ForeColor = Color.Red;
                return;
            }
            if (UtilParam.working == 0)
            {
                // Same claim-flag, show-progress, start-thread sequence as the other operations.
                UtilParam.working = 1;
                lb_status.Text = "重启中...";
                lb_status.ForeColor = Color.Blue;
                Thread thread = new Thread(btn_reset_thread);
                thread.Start();
            }
            else
            {
                lb_status.Text = "上一次操作未完成中，请勿重复点击!";
                lb_status.ForeColor = Color.Orange;
            }
        }

        /// <summary>
        /// 设备恢复出厂设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_factory_Click(object sender, EventArgs e)
        {
            if (UtilParam.CONSTATUS == 0)
            {
                lb_status.Text = "连接未打开,重启失败!";
                lb_status.ForeColor = Color.Red;
                return;
            }
            if (UtilParam.working == 0)
            {
                // Same busy-flag sequence as the restart handler, handing off to
                // btn_factory_thread.
                UtilParam.working = 1;
                lb_status.Text = "恢复中...";
                lb_status.ForeColor = Color.Blue;
                Thread thread = new Thread(btn_factory_thread);
                thread.Start();
            }
            else
            {
                lb_status.Text = "上一次操作未完成中，请勿重复点击!";
                lb_status.ForeColor = Color.Orange;
            }
        }

        /// <summary>
        /// 进入配置模式线程
        /// </summary>
        public void btn_join_set_thread()
        {
            try
            {
                // The frame has six bytes: fixed bytes at positions 0, 1, 4 and 5 surround a
                // command byte at 2 and a sub-command at 3. The restart and factory-reset threads
                // use the same layout with different command bytes.
                byte[] send_frame = new byte[6];
                send_frame[0] = 104;
                send_frame[1] = 58;
                send_frame[2] = UtilParam.SET_CMD;
                send_frame[3] = UtilParam.SET_T_CMD;
                send_frame[4] = 69;
                send_frame[5] = 46;

                // The port state is read here on the worker thread; the click handler only checked
                // CONSTATUS.
                if (!serial_.IsOpen)
                {
                    UtilParam.working = 0;
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "进入配置模式失败,串口未打开.";
                        lb_status.ForeColor = Color.Red;
                    }));
                    return;
                }
                if (serial_.IsOpen)
                {
                    // Both receive counters are zeroed before the write, so that REV_LEN counts
                    // only bytes arriving after this frame was sent.
                    UtilParam.REV_LEN = 0;
                    usb_recv_index = 0;
                    serial_.Write(send_frame, 0, send_frame.Length);
                }
                // Unlike the restart and factory-reset threads, this wait is a fixed 199 calls to
                // Util.delayUs(1). It neither stops early nor uses MAX_TIME.
                for (int i = 1; i < 200; i++)
                {
                    Util.delayUs(1);
                }

                // No byte at all after the wait is reported as a timeout rather than as a bad
                // reply.
                if (UtilParam.REV_LEN == 0)
                {
                    UtilParam.working = 0;
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "进入配置模式失败,返回超时！";
                        lb_status.ForeColor = Color.Red;
                    }));
                    return;
                }

                // A reply shorter than the six-byte request is rejected before the scan below
                // indexes into usb_recv_frame.
                if (UtilParam.REV_LEN < send_frame.Length)
                {
                    UtilParam.working = 0;
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "进入配置模式失败,返回错误！";
                        lb_status.ForeColor = Color.Red;
                    }));
                    return;
                }

                bool ok = false;
                // The command pair may sit at any offset: each i tests bytes i+2 and i+3, up to
                // the last byte received. With REV_LEN 6, i runs from 0 to 2, testing the pairs
                // (2,3), (3,4) and (4,5).
                for (int i = 0; i < UtilParam.REV_LEN - 3; i++)
                {
                    if (usb_recv_frame[i + 2] == UtilParam.SET_CMD
                        && usb_recv_frame[i+3] == UtilParam.SET_T_CMD)
                    {
                        ok = true;
                    }
                }
                // Success needs only one matching pair anywhere in the reply; the fixed bytes are
                // not compared.
                if(ok)
                {
                    UtilParam.working = 0;
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.ForeColor = Color.Blue;
                        lb_status.Text = "进入配置模式成功.";
                    }));
                }
                else
                {
                    UtilParam.working = 0;
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "进入配置模式失败,返回错误！";
                        lb_status.ForeColor = Color.Red;
                    }));
                }
            }
            catch (Exception ex)
            {
                // This is the worker thread, so both the message box and the status update go
                // through Invoke. The flag is cleared first, so the next operation can start even
                // while the box is open.
                UtilParam.working = 0;
                this.Invoke(new EventHandler(delegate
                {
                    MessageBoxEx.Show(this, "异常" + ex.Message, "温馨提示");
                    lb_status.Text = "进入配置模式失败";
                    lb_status.ForeColor = Color.Red;
                }));
            }
        }

        /// <summary>
        /// 重启的线程
        /// </summary>
        public void btn_reset_thread()
        {
            try
            {
                byte[] send_frame = new byte[6];
                send_frame[0] = 104;
                send_frame[1] = 58;
                // Same layout as the enter-config frame, with WRITE_CMD at position 2 and
                // RESET_CMD at position 3.
                send_frame[2] = UtilParam.WRITE_CMD;
                send_frame[3] = UtilParam.RESET_CMD;
                send_frame[4] = 69;
                send_frame[5] = 46;

                if (!serial_.IsOpen)
                {
                    UtilParam.working = 0;
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "重启失败串口未打开";
                        lb_status.ForeColor = Color.Red;
                    }));
                    return;
                }
                if (serial_.IsOpen)
                {
                    // Counters are zeroed before the write, as in the enter-config thread.
                    UtilParam.REV_LEN = 0;
                    usb_recv_index = 0;
                    serial_.Write(send_frame, 0, send_frame.Length);
                }

                // Polls up to MAX_TIME times, with Util.delayUs(1) between tries, and leaves early
                // once exactly six bytes have arrived. At 9600 baud, MAX_TIME is 1840.
                int times = 0;
                while (times < UtilParam.MAX_TIME)
                {
                    times++;
                    if (times >= UtilParam.MAX_TIME || UtilParam.REV_LEN == send_frame.Length)
                    {
                        break;
                    }
                    Util.delayUs(1);
                }

                // After the loop, zero bytes means nothing arrived within MAX_TIME polls.
                if (UtilParam.REV_LEN == 0)
                {
                    UtilParam.working = 0;
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "重启失败，接收超时！";
                        lb_status.ForeColor = Color.Red;
                    }));
                    return;
                }

                // Only short replies are rejected here. A reply longer than six bytes goes on to
                // the command check, whereas the factory-reset thread requires exactly six.
                if (UtilParam.REV_LEN < send_frame.Length)
                {
                    UtilParam.working = 0;
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "返回错误，重启失败！";
                        lb_status.ForeColor = Color.Red;
                    }));
                    return;
                }

                // The reply is accepted when byte 3, the position of RESET_CMD in the request,
                // matches it. The other bytes are not compared.
                if (usb_recv_frame[3] != UtilParam.RESET_CMD)
                {
                    UtilParam.working = 0;
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "返回错误，重启失败！";
                        lb_status.ForeColor = Color.Red;
                    }));
                    return;
                }

                UtilParam.working = 0;
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.ForeColor = Color.Blue;
                    lb_status.Text = "重启成功";
                }));
            }
            catch (Exception ex)
            {
                // Unlike the enter-config thread, the exception text goes onto the status line
                // instead of a message box.
                UtilParam.working = 0;
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.Text = "重启失败,异常" + ex.Message;
                    lb_status.ForeColor = Color.Red;
                }));
            }
        }

        /// <summary>
        /// 恢复出厂线程
        /// </summary>
        public void btn_factory_thread()
        {
            try
            {
                byte[] send_frame = new byte[6];
                send_frame[0] = 104;
                send_frame[1] = 58;
                // Same layout as the restart frame, with DEFAULT_CMD at position 3.
                send_frame[2] = UtilParam.WRITE_CMD;
                send_frame[3] = UtilParam.DEFAULT_CMD;
                send_frame[4] = 69;
                send_frame[5] = 46;
                if (!serial_.IsOpen)
                {
                    UtilParam.working = 0;
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "串口未打开,恢复出厂失败";
                        lb_status.ForeColor = Color.Red;
                    }));
                    return;
                }
                if (serial_.IsOpen)
                {
                    UtilParam.REV_LEN = 0;
                    usb_recv_index = 0;
                    serial_.Write(send_frame, 0, send_frame.Length);
                }

                // Same bounded poll as the restart thread, ending after MAX_TIME tries or at
                // exactly six received bytes.
                int times = 0;
                while (times < UtilParam.MAX_TIME)
                {
                    times++;
                    if (times >= UtilParam.MAX_TIME || UtilParam.REV_LEN == send_frame.Length)
                    {
                        break;
                    }
                    Util.delayUs(1);
                }
                if (UtilParam.REV_LEN == 0)
                {
                    UtilParam.working = 0;
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "接收超时，恢复出厂失败!";
                        lb_status.ForeColor = Color.Red;
                    }));
                    return;
                }

                // The reply must be exactly six bytes here, so a longer reply fails as well as a
                // shorter one.
                if (send_frame.Length != UtilParam.REV_LEN)
                {
                    UtilParam.working = 0;
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "返回错误，恢复出厂失败!";
                        lb_status.ForeColor = Color.Red;
                    }));
                    return;
                }
                // Only byte 3 is compared with DEFAULT_CMD.
                if (usb_recv_frame[3] != UtilParam.DEFAULT_CMD)
                {
                    UtilParam.working = 0;
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "返回错误，恢复出厂失败!";
                        lb_status.ForeColor = Color.Red;
                    }));
                    return;
                }

                UtilParam.working = 0;
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.ForeColor = Color.Blue;
                    lb_status.Text = "恢复出厂成功";
                }));
            }
            catch (Exception ex)
            {
                // Any exception clears the flag and puts its message on the status line.
                UtilParam.working = 0;
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.Text = "恢复出厂失败,异常" + ex.Message;
                    lb_status.ForeColor = Color.Red;
                }));
            }
        }

        /// <summary>
        /// 波特率文本检查
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmb_baud_rs485_2_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Several key-press handlers delegate to one shared filter in Util, so changing that
            // filter affects every field wired to them.
            Util.Uint32_textBox_KeyPress(sender, e);
        }

        /// <summary>
        /// 超时时间文本检查
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt_timeout_rs485_2_KeyPress(object sender, KeyPressEventArgs e)
        {
            Util.Uint32_textBox_KeyPress(sender, e);
        }

        /// <summary>
        /// 波特率点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmb_baud_common_Click(object sender, EventArgs e)
        {
            // The sender is cast to ComboBox, so attaching this handler to any other kind of
            // control throws InvalidCastException. Opening the list on click lets one handler
            // serve several combo boxes.
            ComboBox comboBox = (ComboBox)sender;
            comboBox.DroppedDown = true;
        }

        /// <summary>
        /// 超时时间文本框只能输入uint32类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt_timeout_rs485_1_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Port 1's timeout field uses the same shared filter as port 2's.
            Util.Uint32_textBox_KeyPress(sender, e);
        }

        /// <summary>
        /// 数据位文本只能输入uint32类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmb_databit_rs485_2_KeyPress(object sender, KeyPressEventArgs e)
        {
            Util.Uint32_textBox_KeyPress(sender, e);
        }

        private void cmb_databit_rs485_2_KeyPress_1(object sender, KeyPressEventArgs e)
        {
            // Every key is marked as handled, so all typing is discarded and the text changes only
            // by choosing an item from the list.
            e.Handled = true;
        }

        private void cmb_priority_Channel_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Every key is discarded, so the channel changes only through the list, whose
            // SelectedIndex is the value the save handler stores.
            e.Handled = true;
        }
    }
}
