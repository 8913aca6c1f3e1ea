/*
 * Reads the device's configuration image over the serial port in fixed-size packets and fills the
 * form's controls from it, and writes the image back the same way. Both directions use one frame
 * shape: 0x68 0x3A, a command byte, a function code, a more-packets flag, a two-byte packet index,
 * a two-byte length, any data with its two CRC16 bytes, and the closing bytes 'E' '.'. Before each
 * write to serial_, the code clears UtilParam.REV_LEN and usb_recv_index, then spins until REV_LEN
 * reaches the expected reply length and reads the reply from usb_recv_frame, so those fields must
 * be filled by a receive path while it waits. app_TransmitDef_Union.App_transmit is the shared
 * image: its serialized length sets the packet count, readInfo replaces it with the received
 * bytes, and btn_save_thread sends it as it stands. Every exit from either method clears
 * UtilParam.working and reports through lb_status via Invoke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Security.Cryptography;


namespace RS485_HUB
{
    public partial class Form1 : Form
    {
        //////////////////////////////////// 读取、保存、升级相关--begin //////////////////////////////////////////////
        /// <summary>
        /// 读取
        /// </summary>
        public void readInfo()
        {
            // Each failure below sets lb_status in red, clears UtilParam.working and returns. Only
            // a full pass sets UtilParam.READSTATUS to 1, and any exception ends in the catch
            // block, including one that Control.Invoke rethrows from the UI delegate.
            try
            {
                // A CONSTATUS of 0 stops the read before anything is sent. Invoke runs the label
                // update on the UI thread and waits for it, so this method can run on a worker
                // thread.
                if (UtilParam.CONSTATUS == 0)
                {
                    this.Invoke(new EventHandler(delegate {
                        lb_status.Text = "读取信息失败，连接未打开"; //修改文字
                        lb_status.ForeColor = Color.Red;
                    }));
                    UtilParam.working = 0;              
                    return;
                }

                // The current image is serialized only to learn its length. That length sets the
                // packet count and later caps how many received bytes are kept.
                byte[] temp_write_arr= app_TransmitDef_Union.App_transmit.Serialize();           
                // The division is done in double so Ceiling rounds up: a 748-byte image with 520
                // bytes per packet takes 2 packets.
                int count = (int)Math.Ceiling((double)temp_write_arr.Length / UtilParam.WRITE_PACKAGE_EVERY);

                if (count < 0)
                {
                    count = 0;
                    this.Invoke(new EventHandler(delegate {
                        lb_status.Text = "读取信息失败,总包数异常."; //修改文字
                        lb_status.ForeColor = Color.Red;
                    }));
                    UtilParam.working = 0;
                    return;
                }
                //总头9，后面是数据，尾4: 数据head 9 + data [data.length] + CRC2 + ".E"(2) 
                byte[] read_request = new byte[11];
                // data holds one whole reply frame, so a reply must be exactly
                // READ_PACKAGE_EVERY_I bytes long.
                byte[] data = new byte[UtilParam.READ_PACKAGE_EVERY_I];
                byte[] temp_bt = new byte[2];
                // temp_head is where the payload starts in a reply, and temp_tail covers the two
                // CRC bytes plus 'E' '.'.
                int temp_head = UtilParam.data_head_z;
                int temp_tail = 4;
                // Worked example: with a 533-byte reply and a 9-byte head, 533 - 9 - 4 leaves 520
                // payload bytes per packet.
                int temp_data_len = UtilParam.READ_PACKAGE_EVERY_I - temp_head - temp_tail;//数据长度
                byte[] temp_master_recv = new byte[temp_data_len];
                // temp_package_send is sized to the serialized image, not to count times the
                // payload, so it ends up holding exactly the image's bytes.
                byte[] temp_package_send = new byte[temp_write_arr.Length];
                // This is the running write position in temp_package_send across all packets, and
                // it never exceeds temp_write_arr.Length.
                int temp_package_send_index = 0;

                // With count 0 no request is sent and an empty buffer goes to Deserialize.
                for (int i = 0; i < count; i++)
                {
                    // The request is rebuilt on each pass, and only the flag and index bytes
                    // change between packets.
                    read_request[0] = 0x68;
                    read_request[1] = 0x3A;
                    read_request[2] = UtilParam.READ_CMD;//读操作
                    read_request[3] = UtilParam.READ_INFO_CMD;//功能码
                                                               // 结尾标识
                    if (i == count - 1) //下个是尾
                    {
                        // Flag 0 marks the last packet and 1 says more follow. For example, with
                        // count 2, packet 0 carries 1 and packet 1 carries 0.
                        read_request[4] = 0x00;
                    }
                    else
                    {
                        read_request[4] = 0x01;
                    }
                    // The index goes out big-endian, so packet 300 is sent as 0x01 0x2C. Indexes
                    // above 65535 lose their high bits in the casts.
                    read_request[5] = (byte)(i >> 8);//总包索引hi
                    read_request[6] = (byte)(i & (0xFF));//总包索引low

                    // A read request carries no data, so its length field is zero and it has no
                    // CRC, which makes the request 11 bytes long.
                    read_request[7] = 0x00; // 整包数据长度high
                    read_request[8] = 0x00; // 整包数据长度Low

                    read_request[9] = 0x45; // E
                    read_request[10] = 0x2E; // .

                    // The port is checked on every packet, so a port that closes between packets
                    // ends the read here instead of reaching Write.
                    if (!(serial_.IsOpen))//没打开
                    {
                        this.Invoke(new EventHandler(delegate {
                            lb_status.Text = "读取信息失败,串口未打开."; //修改文字
                            lb_status.ForeColor = Color.Red;
                        }));
                        UtilParam.working = 0;
                        return;

                    }


                    if (serial_.IsOpen)
                    {
                        // The receive counters are cleared before the request goes out, so a reply
                        // arriving right after Write is counted from zero rather than added to an
                        // old one.
                        UtilParam.REV_LEN = 0;
                        usb_recv_index = 0;
                        serial_.Write(read_request, 0, read_request.Length);//发送查询指令
                    }

                    // The wait polls with Util.delayUs(1) between checks for up to MAX_TIME
                    // passes. It ends early only if REV_LEN is changed elsewhere while it spins.
                    int j = 0;
                    while (true)
                    {
                        j++;
                        // The loop leaves once j reaches MAX_TIME or REV_LEN equals a full reply.
                        // A partial reply therefore runs out the whole wait and is then caught by
                        // the length checks below.
                        if (!(j < UtilParam.MAX_TIME && UtilParam.REV_LEN != UtilParam.READ_PACKAGE_EVERY_I)) { break; }
                        Util.delayUs(1);
                    }

                    //回读失败
                    if (UtilParam.REV_LEN == 0)
                    {
                        // Receiving no bytes at all within the wait is reported as a timeout. A
                        // nonzero but wrong count falls through to the next check.
                        this.Invoke(new EventHandler(delegate {
                            lb_status.Text = "读取信息失败，处理超时！";
                            lb_status.ForeColor = Color.Red;
                        }));
                        UtilParam.working = 0;
                        return;
                    }

                    //回读长度错误
                    if (!(UtilParam.READ_PACKAGE_EVERY_I == UtilParam.REV_LEN))
                    {
                        // Short or over-long replies are rejected whole, because every later index
                        // assumes a full READ_PACKAGE_EVERY_I frame.
                        this.Invoke(new EventHandler(delegate {
                            lb_status.Text = "读取信息失败，接收长度不一致，请检查！";
                            lb_status.ForeColor = Color.Red;
                        }));
                        UtilParam.working = 0;
                        return;
                    }

                    //接收到正确的数据 储存
                    for (int k = 0; k < UtilParam.READ_PACKAGE_EVERY_I; k++)
                    {
                        // The frame is copied out of usb_recv_frame, and the header and tail
                        // checks below work on this copy.
                        data[k] = usb_recv_frame[k];
                    }

                    //功能码错误
                    if (!(data[0] == 0x68 && data[1] == 0x3A && data[2] == UtilParam.READ_CMD) || !(data[3] == UtilParam.READ_INFO_CMD))
                    {
                        // The reply must echo the start bytes 0x68 0x3A, the read command and the
                        // info function code, so a reply to any other command is refused here.
                        this.Invoke(new EventHandler(delegate {
                            lb_status.Text = "读取信息失败,接收数据错误，请检查！";
                            lb_status.ForeColor = Color.Red;
                        }));

                        // 让查询停止
                        UtilParam.working = 0;
                        return;
                    }

                    //结尾错误
                    if (data[UtilParam.READ_PACKAGE_EVERY_I - 2] != 0x45 || !(data[UtilParam.READ_PACKAGE_EVERY_I - 1] == 0x2E))
                    {
                        // The last two bytes must be 'E' then '.', the same terminator the request
                        // itself ends with.
                        this.Invoke(new EventHandler(delegate {
                            lb_status.Text = "读取信息失败,接收数据错误，请检查！";
                            lb_status.ForeColor = Color.Red;
                        }));
                        UtilParam.working = 0;
                        return;
                    }

                    //获取主体数据，计算CRC 并进行比对
                    for (int k = 0; k < temp_data_len; k++)
                    {
                        // The payload is taken straight from usb_recv_frame starting at temp_head.
                        // For a 9-byte head and a 533-byte frame, that is reply bytes 9 through
                        // 528.
                        temp_master_recv[k] = usb_recv_frame[k + temp_head];//idx 9 = data0 开始取
                    }

                    // CRC.CRC16 returns two bytes. The first is compared with the byte four from
                    // the end and the second with the byte three from the end, which are the two
                    // bytes just before 'E' '.'.
                    temp_bt = CRC.CRC16(temp_master_recv);

                    //CRC VALID
                    if (!(temp_bt[0] == data[UtilParam.READ_PACKAGE_EVERY_I - 4] && temp_bt[1] == data[UtilParam.READ_PACKAGE_EVERY_I - 3]))
                    {
                        // A CRC mismatch aborts the whole read. App_transmit is replaced only
                        // after every packet has passed, so it keeps its previous content.
                        UtilParam.working = 0;
                        this.Invoke(new EventHandler(delegate {
                            lb_status.Text = "读取信息失败,CRC验证错误.";
                            lb_status.ForeColor = Color.Red;
                        }));
                        return;
                    }

                    //添加数据
                    for (int k = 0; k < temp_data_len; k++)
                    {
                        // Bytes past the image length are dropped, which discards the padding in
                        // the last packet. For a 748-byte image and 520-byte payloads, packet 1
                        // keeps 228 bytes and ignores 292.
                        if (temp_package_send_index < temp_write_arr.Length)
                        {
                            temp_package_send[temp_package_send_index] = temp_master_recv[k];
                            temp_package_send_index++;
                        }
                        
                    }

                }
                //传给结构体进行反序列化
                app_TransmitDef_Union.App_transmit = app_TransmitDef_Union.App_transmit.Deserialize(temp_package_send);


                //获取cpuid
                string serial_str = "";
                // The serial string is the first cpu_id word as hex padded to eight digits,
                // followed by the hex sum of all words. For example, words 0x1A, 0x02 and 0x03
                // give "0000001A" then "1F", so "0000001A1F".
                Serial_num serialNum = new Serial_num();
                serialNum.cpu_id = app_TransmitDef_Union.App_transmit.appInfoTypeDef.cpu_id;
                // sum_cpu is a uint, so in C#'s default unchecked context a sum past 0xFFFFFFFF
                // wraps around instead of throwing.
                uint sum_cpu = 0;
                for (int k = 0; k < serialNum.cpu_id.Length; k++)
                {
                    sum_cpu = sum_cpu + serialNum.cpu_id[k];
                    if(k == 0)
                    {
                        serial_str = serial_str + serialNum.cpu_id[k].ToString("X2").PadLeft(8, '0');
                    }
                    
                }
                // X2 sets only a minimum of two digits, so a larger sum prints in full; for
                // example, 0x1F3 prints as "1F3".
                serial_str = serial_str + sum_cpu.ToString("X2");

                //temp  取出来停止位
                int temp_stopbit_rs485_1 = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.StopBite;
                // The stop-bit codes are read into locals before the UI delegate, whose range
                // checks use them. Each code is later mapped to a combo index by subtracting 2.
                int temp_stopbit_rs485_2 = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.StopBite;
                int temp_stopbit_rs485_3 = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.StopBite;
                int temp_stopbit_rs485_4 = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.StopBite;
                int temp_stopbit_rs485_5 = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.StopBite;

                // This delegate runs on the UI thread, and the calling thread waits until it
                // finishes. The final status, the clearing of working and the setting of
                // READSTATUS all come after the controls are filled.
                this.Invoke(new EventHandler(delegate {
                    // app info

                    lb_boot_version.Text =  System.Text.Encoding.ASCII.GetString(app_TransmitDef_Union.App_transmit.boardCfgUnion.version);
                    // A "V" is added only when the text has none anywhere, so "1.2" becomes "V1.2"
                    // while "V1.2" stays as it is.
                    if (lb_boot_version.Text.IndexOf("V") == -1)
                    {
                        lb_boot_version.Text = "V" + lb_boot_version.Text;
                    }

                    // The software version is followed by the Date bytes in hex, inside
                    // parentheses, formatted by Util.ByteToHexStr.
                    lb_soft_version.Text = System.Text.Encoding.ASCII.GetString(app_TransmitDef_Union.App_transmit.appInfoTypeDef.Version)
                    +"("
                    + Util.ByteToHexStr(app_TransmitDef_Union.App_transmit.appInfoTypeDef.Date, app_TransmitDef_Union.App_transmit.appInfoTypeDef.Date.Length)
                     +")";
                    if (lb_soft_version.Text.IndexOf("V") == -1)
                    {
                        lb_soft_version.Text = "V" + lb_soft_version.Text;
                    }

                    lb_deviceModel.Text = "ZALDETEC-"+ System.Text.Encoding.ASCII.GetString(app_TransmitDef_Union.App_transmit.appInfoTypeDef.DeviceModel);
                    lb_serinum.Text = serial_str;//显示序列码
                    // DEV_TYPE comes from the single ASCII character at DeviceModel[6], converted
                    // by Util.change_str_to_num_int. It is set here because the channel groups at
                    // the end of this delegate depend on it, so this order must be kept.
                    UtilParam.DEV_TYPE = Util.change_str_to_num_int(System.Text.Encoding.ASCII.GetString(new byte[] { app_TransmitDef_Union.App_transmit.appInfoTypeDef.DeviceModel[6] }));//获取设备类型

                    // RS485-1 RS485-2 RS485-3 RS485-4 Usart2_Conf
                    cmb_baud_rs485_1.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.BaudRate;
                    // Each of the five channel blocks follows the same steps: baud rate and word
                    // length as text, stop bits, parity, pack time and out time, then the two
                    // switch bits of OpenAddressValid.
                    cmb_databit_rs485_1.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.WordLength;
                    //1.stop
                    if (temp_stopbit_rs485_1 >= 2 && temp_stopbit_rs485_1 <= 4) {
                        // Stored stop-bit codes 2, 3 and 4 select combo items 0, 1 and 2; for
                        // example, a code of 3 selects item 1.
                        cmb_stopbit_rs485_1.SelectedIndex = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.StopBite -2 ;
                    }
                    else
                    {
                        // Any other code selects item 0. This nested Invoke runs at once because
                        // the code is already on the UI thread, and Thread.Sleep(200) holds the UI
                        // thread for that time. The completion text at the end of the delegate
                        // later replaces the warning.
                        this.Invoke(new EventHandler(delegate {
                            lb_status.Text = "停止位读取出问题,已使用默认值！";
                            lb_status.ForeColor = Color.Red;
                        }));
                        Thread.Sleep(200);
                        cmb_stopbit_rs485_1.SelectedIndex = 0;
                    }

                    //1.Par
                    //parity
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.Parity == 0x4E)
                    {
                        // Parity is stored as the ASCII letter 'N', 'O' or 'E', which selects item
                        // 0, 1 or 2. Any other byte leaves the previous selection in place.
                        cmb_parity_rs485_1.SelectedIndex = 0;
                    }
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.Parity == 0x4F)
                    {
                        cmb_parity_rs485_1.SelectedIndex = 1;
                    }
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.Parity == 0x45)
                    {
                        cmb_parity_rs485_1.SelectedIndex = 2;
                    }

                    txt_timeout_rs485_1.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.PackTime;
                    txt_outtime_rs485_1.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.OutTime;
                    // OpenAddressValid packs two switches: bit 1 (0x02) drives the white-list box
                    // and bit 0 (0x01) the address filter. For example, 0x03 checks both, 0x02
                    // checks only the white list, and other bits are ignored.
                    byte _temp_byte =  app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.OpenAddressValid;
                    if ((_temp_byte & 0x02) == 0x02)
                    {
                        cb_rs485_1_white_list_switch.Checked = true;
                    }
                    else
                    {
                        cb_rs485_1_white_list_switch.Checked =false;
                    }

                    if ((_temp_byte & 0x01) == 0x01)
                    {
                        cb_rs485_1_addr_filter_switch.Checked = true;
                    }
                    else
                    {
                        cb_rs485_1_addr_filter_switch.Checked = false;
                    }



                    // Channel 2 repeats the channel 1 mapping with its own controls, and
                    // _temp_byte is reused for each channel's switch bits.
                    cmb_baud_rs485_2.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.BaudRate;
                    cmb_databit_rs485_2.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.WordLength;
                    //2.stop
                    if (temp_stopbit_rs485_2 >= 2 && temp_stopbit_rs485_2 <= 4)
                    {
                        cmb_stopbit_rs485_2.SelectedIndex = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.StopBite - 2;
                    }
                    else
                    {
                        this.Invoke(new EventHandler(delegate { 
                            lb_status.Text = "停止位读取出问题,已使用默认值！"; 
                            lb_status.ForeColor = Color.Red;
                        }));
                        Thread.Sleep(200);
                        cmb_stopbit_rs485_2.SelectedIndex = 0;
                    }

                    //2.Par
                    //parity
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.Parity == 0x4E)
                    {
                        cmb_parity_rs485_2.SelectedIndex = 0;
                    }
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.Parity == 0x4F)
                    {
                        cmb_parity_rs485_2.SelectedIndex = 1;
                    }
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.Parity == 0x45)
                    {
                        cmb_parity_rs485_2.SelectedIndex = 2;
                    }

                    txt_timeout_rs485_2.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.PackTime;

                    txt_outtime_rs485_2.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.OutTime;

                    _temp_byte = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.OpenAddressValid;

                    if ((_temp_byte & 0x02) == 0x02)
                    {
                        cb_rs485_2_white_list_switch.Checked = true;
                    }
                    else
                    {
                        cb_rs485_2_white_list_switch.Checked = false;
                    }

                    if ((_temp_byte & 0x01) == 0x01)
                    {
                        cb_rs485_2_addr_filter_switch.Checked = true;
                    }
                    else
                    {
                        cb_rs485_2_addr_filter_switch.Checked = false;
                    }

                    // Channel 3 uses the same mapping, including the stop-bit fallback to item 0.
                    cmb_baud_rs485_3.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.BaudRate;
                    cmb_databit_rs485_3.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.WordLength;

                    //3.stop
                    if (temp_stopbit_rs485_3 >= 2 && temp_stopbit_rs485_3 <= 4)
                    {
                        cmb_stopbit_rs485_3.SelectedIndex = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.StopBite - 2;
                    }
                    else
                    {
                        this.Invoke(new EventHandler(delegate {
                            lb_status.Text = "停止位读取出问题,已使用默认值！";
                            lb_status.ForeColor = Color.Red;
                        }));
                        Thread.Sleep(200);
                        cmb_stopbit_rs485_3.SelectedIndex = 0;
                    }

                    //3.Par
                    //parity
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.Parity == 0x4E)
                    {
                        cmb_parity_rs485_3.SelectedIndex = 0;
                    }
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.Parity == 0x4F)
                    {
                        cmb_parity_rs485_3.SelectedIndex = 1;
                    }
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.Parity == 0x45)
                    {
                        cmb_parity_rs485_3.SelectedIndex = 2;
                    }

                    txt_timeout_rs485_3.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.PackTime;

                    txt_outtime_rs485_3.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.OutTime;
                    _temp_byte = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.OpenAddressValid;

                    if ((_temp_byte & 0x02) == 0x02)
                    {
                        cb_rs485_3_white_list_switch.Checked = true;
                    }
                    else
                    {
                        cb_rs485_3_white_list_switch.Checked = false;
                    }

                    if ((_temp_byte & 0x01) == 0x01)
                    {
                        cb_rs485_3_addr_filter_switch.Checked = true;
                    }
                    else
                    {
                        cb_rs485_3_addr_filter_switch.Checked = false;
                    }



                    // Channel 4 uses the same mapping, but its group box is enabled only when
                    // DEV_TYPE is 4.
                    cmb_baud_rs485_4.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.BaudRate;
                    cmb_databit_rs485_4.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.WordLength;
                    //4.stop
                    if (temp_stopbit_rs485_4 >= 2 && temp_stopbit_rs485_4 <= 4)
                    {
                        cmb_stopbit_rs485_4.SelectedIndex = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.StopBite - 2;
                    }
                    else
                    {
                        this.Invoke(new EventHandler(delegate {
                            lb_status.Text = "停止位读取出问题,已使用默认值！";
                            lb_status.ForeColor = Color.Red;
                        }));
                        Thread.Sleep(200);
                        cmb_stopbit_rs485_4.SelectedIndex = 0;
                    }

                    //4.par
                    //parity
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.Parity == 0x4E)
                    {
                        cmb_parity_rs485_4.SelectedIndex = 0;
                    }
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.Parity == 0x4F)
                    {
                        cmb_parity_rs485_4.SelectedIndex = 1;
                    }
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.Parity == 0x45)
                    {
                        cmb_parity_rs485_4.SelectedIndex = 2;
                    }

                    txt_timeout_rs485_4.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.PackTime;

                    txt_outtime_rs485_4.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.OutTime;
                    _temp_byte = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.OpenAddressValid;

                    if ((_temp_byte & 0x02) == 0x02)
                    {
                        cb_rs485_4_white_list_switch.Checked = true;
                    }
                    else
                    {
                        cb_rs485_4_white_list_switch.Checked = false;
                    }

                    if ((_temp_byte & 0x01) == 0x01)
                    {
                        cb_rs485_4_addr_filter_switch.Checked = true;
                    }
                    else
                    {
                        cb_rs485_4_addr_filter_switch.Checked = false;
                    }
                    

                    // Channel 5 uses the same mapping, and like channel 4 its group is enabled
                    // only when DEV_TYPE is 4.
                    cmb_baud_rs485_5.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.BaudRate;
                    cmb_databit_rs485_5.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.WordLength;

                    //5.stop
                    if (temp_stopbit_rs485_5 >= 2 && temp_stopbit_rs485_5 <= 4)
                    {
                        cmb_stopbit_rs485_5.SelectedIndex = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.StopBite - 2;
                    }
                    else
                    {
                        this.Invoke(new EventHandler(delegate {
                            lb_status.Text = "停止位读取出问题,已使用默认值！";
                            lb_status.ForeColor = Color.Red;
                        }));
                        Thread.Sleep(200);
                        cmb_stopbit_rs485_5.SelectedIndex = 0;
                    }

                    //5.Par
                    //parity
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.Parity == 0x4E)
                    {
                        cmb_parity_rs485_5.SelectedIndex = 0;
                    }
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.Parity == 0x4F)
                    {
                        cmb_parity_rs485_5.SelectedIndex = 1;
                    }
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.Parity == 0x45)
                    {
                        cmb_parity_rs485_5.SelectedIndex = 2;
                    }

                    txt_timeout_rs485_5.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.PackTime;

                    txt_outtime_rs485_5.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.OutTime;
                    _temp_byte = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.OpenAddressValid;

                    if ((_temp_byte & 0x02) == 0x02)
                    {
                        cb_rs485_5_white_list_switch.Checked = true;
                    }
                    else
                    {
                        cb_rs485_5_white_list_switch.Checked = false;
                    }

                    if ((_temp_byte & 0x01) == 0x01)
                    {
                        cb_rs485_5_addr_filter_switch.Checked = true;
                    }
                    else
                    {
                        cb_rs485_5_addr_filter_switch.Checked = false;
                    }
                    // Addr_Offset is shown as plain decimal text with no range check.
                    txt_Addr_Offset.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Addr_Offset;

                     //run model
                    if (app_TransmitDef_Union.App_transmit.appConfTypeDef.RunModel == 0x03)
                    {
                        // Only run models 3 and 4 have a button. Any other stored value shows a
                        // warning, pauses the UI thread for 200 ms and falls back to model 3.
                        rb_runmodel_3.Checked = true;
                    }
                    else if(app_TransmitDef_Union.App_transmit.appConfTypeDef.RunModel == 0x04)
                    {
                        rb_runmodel_4.Checked = true;
                    }
                    else
                    {
                        this.Invoke(new EventHandler(delegate {
                            lb_status.Text = "运行模式读取出问题，使用默认值。";
                            lb_status.ForeColor = Color.Red;
                        }));
                        Thread.Sleep(200);
                        rb_runmodel_3.Checked = true;
                    }

                    // The address length must be 1 or 2. Anything else, including 0, is displayed
                    // as 1 without changing the stored struct.
                    byte _byte = app_TransmitDef_Union.App_transmit.appConfTypeDef.Address_length;
                    if (_byte == 1  || _byte ==2)
                    {
                        cmb_addr_length.Text = "" + app_TransmitDef_Union.App_transmit.appConfTypeDef.Address_length;
                    }
                    else
                    {
                        cmb_addr_length.Text = "1";
                    }

                    if (UtilParam.DEV_TYPE == 2)
                    {
                        // DEV_TYPE 2 enables channel groups 2 and 3 and offers CH2 and CH3 as
                        // priority choices. DEV_TYPE 4 enables groups 2 to 5 and offers CH2 to
                        // CH5.
                        gb_rs_485_2.Enabled = true;
                        gb_rs_485_3.Enabled = true;
                        gb_rs_485_4.Enabled = false;
                        gb_rs_485_5.Enabled = false;

                        // Item 0 is "不设置", meaning no priority channel, and items 1 to DEV_TYPE
                        // are CH2 onward. A stored Priority_Channel larger than DEV_TYPE shows 0.
                        IList<string> arr = new List<string>();
                        arr.Add("不设置");
                        for (int i = 0; i < UtilParam.DEV_TYPE; i++)
                        {
                            arr.Add("CH" + (i + 2));
                        }
                        cmb_priority_Channel.DataSource = arr;

                        // Setting DataSource replaces the list, so SelectedIndex is set
                        // afterwards. For example, with DEV_TYPE 2 the list has 3 items, so a
                        // stored 3 shows item 0.
                        cmb_priority_Channel.SelectedIndex = app_TransmitDef_Union.App_transmit.appConfTypeDef.Priority_Channel < arr.Count ? app_TransmitDef_Union.App_transmit.appConfTypeDef.Priority_Channel : 0;
                    }
                    else if (UtilParam.DEV_TYPE == 4)
                    {
                        gb_rs_485_2.Enabled = true;
                        gb_rs_485_3.Enabled = true;
                        gb_rs_485_4.Enabled = true;
                        gb_rs_485_5.Enabled = true;

                        IList<string> arr = new List<string>();
                        arr.Add("不设置");
                        for (int i = 0; i < UtilParam.DEV_TYPE; i++)
                        {
                            arr.Add("CH" + (i + 2));
                        }
                        cmb_priority_Channel.DataSource = arr;

                        cmb_priority_Channel.SelectedIndex = app_TransmitDef_Union.App_transmit.appConfTypeDef.Priority_Channel < arr.Count ? app_TransmitDef_Union.App_transmit.appConfTypeDef.Priority_Channel : 0;
                    }
                    else
                    {
                        // Any other DEV_TYPE disables groups 2 to 5 and leaves the priority list
                        // as it was.
                        gb_rs_485_2.Enabled = false;
                        gb_rs_485_3.Enabled = false;
                        gb_rs_485_4.Enabled = false;
                        gb_rs_485_5.Enabled = false;
                    }

                    // Reaching this point means every packet passed, and this text replaces any
                    // stop-bit or run-model warning shown above.
                    lb_status.Text = "读取信息完成";
                    lb_status.ForeColor = Color.Blue;
                    // working is cleared on the UI thread inside the delegate, before READSTATUS
                    // is set once Invoke returns.
                    UtilParam.working = 0;

                }));
                // READSTATUS is set only on this path, because every failure returns before it.
                UtilParam.READSTATUS = 1;

            }
            catch (Exception ex)
            {
                // Exceptions from the serial port, from Deserialize or from the UI delegate end
                // here, and READSTATUS is left as it was.
                UtilParam.working = 0;
                this.Invoke(new EventHandler(delegate {
                    lb_status.Text = "读取信息失败,异常" + ex.Message;
                    lb_status.ForeColor = Color.Red;
                }));
            }
        }
        //保存
        public void btn_save_thread()
        {
            // The serialized App_transmit is sent as 533-byte frames, and the method waits after
            // each one for an acknowledgement. Any failure clears working, shows a red status and
            // stops, so later packets are not sent and earlier ones are not undone.
            try
            {

                //准备数据
                byte[] temp_write_arr = app_TransmitDef_Union.App_transmit.Serialize();

                // 数据长度大于等于1 先不考虑小于1的
                int upload_package_count = (int)Math.Ceiling((double)temp_write_arr.Length / UtilParam.WRITE_PACKAGE_EVERY);
                // The packet count uses WRITE_PACKAGE_EVERY while each frame carries
                // WRITE_PACKAGE_EVERY_I data bytes, so the whole image goes out only when the
                // latter is at least the former. An empty image gives 0 packets, which skips the
                // loop and still reports success.
                if (upload_package_count < 0)//长度小于1已经出问题了
                {
                    upload_package_count = 0;
                }


                int upload_package_idx = 0;
                int idx = 0;
                // data_idx carries on across packets, so each frame holds the next slice of the
                // image.
                int data_idx = 0;

                int _send_len = 0;
                int _wait4rev = 0;

                // 固定大小 533，也不管多余的用不用填充0

                byte[] upload_circle;
                for (upload_package_idx = 0; upload_package_idx < upload_package_count; upload_package_idx++)
                {
                    idx = 0;
                    // A new frame is built for each packet. Its 533 bytes must hold 9 header
                    // bytes, WRITE_PACKAGE_EVERY_I data bytes, 2 CRC bytes and 'E' '.', so
                    // WRITE_PACKAGE_EVERY_I can be at most 520; a larger value throws an index
                    // error that ends in the catch block.
                    upload_circle = new byte[533];
                    upload_circle[idx++] = 0x68;
                    upload_circle[idx++] = 0x3A;
                    upload_circle[idx++] = UtilParam.WRITE_CMD;
                    upload_circle[idx++] = UtilParam.WRITE_INFO_CMD;
                    // Flag 0 marks the final packet and 1 says more follow, as in the read
                    // request. The final packet is also acknowledged differently, which is checked
                    // below.
                    if (upload_package_idx == upload_package_count - 1)//最后一包
                    {
                        upload_circle[idx++] = 0x00;
                    }
                    else
                    {
                        upload_circle[idx++] = 0x01;
                    }

                    // As in the read request, the index is shifted right for the high byte.
                    upload_circle[idx++] = (byte)(upload_package_idx >> 8);//总包索引hi
                    // The cast keeps only the bottom 8 bits, so packet 300 goes out as 0x01 then
                    // 0x2C.
                    upload_circle[idx++] = (byte)(upload_package_idx);//总包索引low

                    // Unlike the read request, the length field here carries the per-packet data
                    // length, big-endian.
                    upload_circle[idx++] = (byte)((UtilParam.WRITE_PACKAGE_EVERY_I >> 8));//包长度hi
                    upload_circle[idx++] = (byte)(UtilParam.WRITE_PACKAGE_EVERY_I);//包长度lo

                    //	数据串，数据内容本身

                    //防止溢出
                   
                    for (int j = 0; j < UtilParam.WRITE_PACKAGE_EVERY_I; j++)//写数据
                    {
                        // Once the image runs out, the rest of the frame is filled with zeros. For
                        // a 748-byte image and 520-byte payloads, the second frame holds 228 image
                        // bytes and 292 zeros, and the CRC covers those zeros too.
                        if (data_idx >= temp_write_arr.Length)
                        {
                            upload_circle[idx++] = 0x00; //不够只能补0
                            continue;
                        }
                        upload_circle[idx++] = temp_write_arr[data_idx++];
                    }
                  

                    // crc
                    byte[] CRC16_Fram = new byte[UtilParam.WRITE_PACKAGE_EVERY_I];
                    for (int j = 0; j < CRC16_Fram.Length; j++)
                    {
                        // The CRC covers WRITE_PACKAGE_EVERY_I bytes starting at data_head_z,
                        // which lines up with the data only when data_head_z equals the 9 header
                        // bytes written above.
                        CRC16_Fram[j] = upload_circle[j + UtilParam.data_head_z];//CRC验证 被验证帧数组，从序号9开始 idx=9 data [0 len-1] idx (9 + data - 1) t= hi t+1 = lo
                    }
                    byte[] crc_check = CRC.CRC16(CRC16_Fram);//获取CRC 添加crc校验

                    // The CRC bytes are placed in the order CRC.CRC16 returns them, the same order
                    // readInfo expects in replies.
                    upload_circle[idx++] = crc_check[0];
                    upload_circle[idx++] = crc_check[1];

                    upload_circle[idx++] = 0x45; // E
                    upload_circle[idx++] = 0x2E; // .

                 
                        // _send_len is the filled length, 9 + WRITE_PACKAGE_EVERY_I + 4, which
                        // comes to 533 when WRITE_PACKAGE_EVERY_I is 520.
                        _send_len = idx;
                 

                    // The counters are cleared before Write, as in the read, so a fast reply is
                    // counted.
                    if (serial_.IsOpen)
                    {
                        UtilParam.REV_LEN = 0;
                        usb_recv_index = 0;
                    }

                    // Write is called even if the port is closed. SerialPort.Write then throws
                    // InvalidOperationException, which the catch block reports.
                    serial_.Write(upload_circle, 0, _send_len);

                    // Middle packets and the last packet expect replies of different lengths,
                    // taken from save_success_len_cust and save_success_len_last_pack.
                    _wait4rev = UtilParam.save_success_len_cust;
                    if (upload_package_idx == upload_package_count - 1)
                    {
                        _wait4rev = UtilParam.save_success_len_last_pack;
                    }

                    int wait_count = 0;
                    while (true)
                    {
                        wait_count++;
                        // The wait stops after MAX_TIME passes or when REV_LEN equals the expected
                        // length exactly. A reply that is too long keeps the loop waiting until
                        // the timeout.
                        if (wait_count >= UtilParam.MAX_TIME || UtilParam.REV_LEN == _wait4rev) { break; }
                        Util.delayUs(1);
                    }

                    //没收到回复

                    if (UtilParam.REV_LEN == 0)
                    {
                        // Receiving no reply bytes within the wait is reported as a timeout, and
                        // packets already written are not resent.
                        UtilParam.working = 0;
                        this.Invoke(new EventHandler(delegate
                        {
                            lb_status.Text = "保存信息失败，处理超时，请检查!";
                            lb_status.ForeColor = System.Drawing.Color.Red;
                        }));

                        return;
                    }


                    //收到回复，但回复的数据长度
                    if (!(UtilParam.REV_LEN == _wait4rev))
                    {
                        // A reply of any length other than _wait4rev is rejected, because the tail
                        // check below indexes from _wait4rev.
                        UtilParam.working = 0;
                        this.Invoke(new EventHandler(delegate
                        {
                            lb_status.Text = "保存信息失败,返回长度不对，请检查！";
                            lb_status.ForeColor = System.Drawing.Color.Red;
                        }));
                        return;
                    }

                    //回复内容头、尾不正确

                    //收到回复，
                    if (!(usb_recv_frame[0] == 0x68 && usb_recv_frame[1] == 0x3A && usb_recv_frame[2] == UtilParam.WRITE_CMD && usb_recv_frame[_wait4rev - 2] == 0x45 && usb_recv_frame[_wait4rev - 1] == 0x2E))
                    {
                        // The reply must start with 0x68 0x3A and the write command, and must end
                        // in 'E' '.' at its expected length.
                        UtilParam.working = 0;
                        this.Invoke(new EventHandler(delegate
                        {
                            lb_status.Text = "保存信息失败,返回数据头尾检验不对，请检查！!";
                            lb_status.ForeColor = System.Drawing.Color.Red;
                        }));

                        //保存信息失败
                        return;
                    }

                    //回复功能码不正确
                    if (!(usb_recv_frame[3] == UtilParam.WRITE_INFO_CMD || upload_package_idx == upload_package_count - 1))
                    {
                        // On every packet except the last, byte 3 must echo WRITE_INFO_CMD.
                        UtilParam.working = 0;
                        this.Invoke(new EventHandler(delegate
                        {
                            lb_status.Text = "保存信息失败,返回功能码不对，请检查！!";
                            lb_status.ForeColor = System.Drawing.Color.Red;
                        }));

                        //保存信息失败
                        return;
                    }


                    // This check fails only when none of bytes 4, 5 and 6 (flag, index high, index
                    // low) match the frame sent, so one matching byte is enough. The last packet
                    // skips it.
                    if (!(usb_recv_frame[4] == upload_circle[4] || usb_recv_frame[5] == upload_circle[5] || usb_recv_frame[6] == upload_circle[6] || (upload_package_idx == upload_package_count - 1)))
                    {
                        UtilParam.working = 0;
                        this.Invoke(new EventHandler(delegate
                        {
                            lb_status.Text = "保存信息失败,返回功能码不对，请检查！";
                            lb_status.ForeColor = System.Drawing.Color.Red;
                        }));

                        //保存信息失败
                        return;
                    }

                    // On the last packet only, byte 3 must be SAVE_SUCCESS_CMD instead of the
                    // function code.
                    if (!(usb_recv_frame[3] == UtilParam.SAVE_SUCCESS_CMD || (upload_package_idx != upload_package_count - 1)))
                    {
                        UtilParam.working = 0;
                        this.Invoke(new EventHandler(delegate
                        {
                            lb_status.Text = "保存信息失败,返回功能码不对，请检查！!";
                            lb_status.ForeColor = System.Drawing.Color.Red;
                        }));

                        //保存信息失败
                        return;
                    }

                    // The gap runs after every accepted packet, including the last, before the
                    // next frame or the success message.
                    Util.delayUs(UtilParam.save_zhen_send_rev_interval_time);//发送间隔
        
                }

                // This point is reached only when every packet passed all checks, or when there
                // were no packets at all.
                this.Invoke(new EventHandler(delegate
                {

                    lb_status.Text = "保存信息成功!";
                    lb_status.ForeColor = System.Drawing.Color.Blue;

                }));
                // Unlike in readInfo, working is cleared here after Invoke returns rather than
                // inside the delegate.
                UtilParam.working = 0;


            }
            catch (Exception ex)
            {
                // This catches exceptions from Serialize, from building the frames and from the
                // serial port. Packets already sent are neither resent nor undone.
                UtilParam.working = 0;
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.Text = "保存信息失败,写入异常: " + ex.Message;
                    lb_status.ForeColor = System.Drawing.Color.Red;
                }));

            }

        }


        //////////////////////////////////// 读取、保存、升级相关--end //////////////////////////////////////////////

    }
}
