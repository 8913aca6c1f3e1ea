/*
 * Copies device information and configuration from app_TransmitDef_Union.App_transmit onto the
 * settings form. The CPU id and the five stop-bit values are read on the calling thread. All
 * control updates then run in one Invoke on the UI thread, which blocks the caller until they
 * finish. Each of the five RS485 ports gets the same mapping of baud rate, data bits, stop bits,
 * parity, the two timing fields and two flag bits. The channel count, read from the device model
 * byte, decides which port groups stay enabled and how the priority channel list is built.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RS485_HUB.struct_t;



namespace RS485_HUB
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// Reads only the shared App_transmit structure, so that structure must already hold the
        /// device's info and configuration before this is called. Invoke needs the form's window
        /// handle, so the form must already be created.
        /// </summary>
        public void give_val_2_ui_set_info()
        {
            // Built from the CPU id in the loop below: the first element as hex padded to eight
            // characters, followed by the hex sum of all elements.
            string temp = "";
            Serial_num write_serial = new Serial_num();

            write_serial.cpu_id = app_TransmitDef_Union.App_transmit.appInfoTypeDef.cpu_id;
            uint add = 0; 
            // Worked example: cpu_id {0x1A, 0x2B} gives "0000001A" from the first element, then
            // the sum 0x45, so temp ends as "0000001A45".
            for (int i = 0; i < write_serial.cpu_id.Length; i++)
            {
                add += write_serial.cpu_id[i];
                if(i == 0)
                { 
                    temp += write_serial.cpu_id[i].ToString("X2").PadLeft(8, '0');
                }
            }

            // X2 sets a minimum of two hex digits, so a sum above 0xFF prints with more digits,
            // for example 0x1F4 as "1F4".
            temp += add.ToString("X2");


            // The five stop-bit values are copied here, outside the UI delegate. The range checks
            // inside the delegate test these copies, while the selected index is computed from the
            // structure field again.
            int temp_stopbit_rs485_1 = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.StopBite;
            int temp_stopbit_rs485_2 = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.StopBite;
            int temp_stopbit_rs485_3 = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.StopBite;
            int temp_stopbit_rs485_4 = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.StopBite;
            int temp_stopbit_rs485_5 = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.StopBite;

            // Everything from here to the end of the method runs on the UI thread. Control.Invoke
            // is synchronous, so the calling thread waits until every control below has been set.
            Invoke(new EventHandler(delegate
            {
                // The single byte is decoded as one ASCII character, and the resulting
                // one-character string is passed to Util.change_str_to_num_int. The result is
                // stored in UtilParam.DEV_TYPE and is checked at the end of this method to enable
                // port groups.
                UtilParam.DEV_TYPE =
                     Util.change_str_to_num_int(Encoding.ASCII.GetString(new byte[] { app_TransmitDef_Union.App_transmit.appInfoTypeDef.DeviceModel[6] }));//DeviceModel[6]代表 设备通道数

                // 固定为串口1

                cmb_baud_rs485_1.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.BaudRate + "";
                // Baud rate and word length are written as combo box text rather than as an index,
                // so the displayed number is exactly the stored value.
                cmb_databit_rs485_1.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.WordLength + "";
                // Stored stop-bit codes 2 to 4 map to list indexes 0 to 2 by subtracting 2. For
                // example, a stored 3 selects index 1.
                if (temp_stopbit_rs485_1 >= 2 && temp_stopbit_rs485_1 <= 4)
                {
                    cmb_stopbit_rs485_1.SelectedIndex = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.StopBite - 2;
                }
                else
                {
                    // This Invoke runs on the UI thread already, so the delegate executes
                    // directly. The red message tells the user that index 0 was used instead of
                    // the stored code.
                    Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "停止位读取出问题,已使用默认值！";
                        lb_status.ForeColor = System.Drawing.Color.Red;
                    }));
                    Thread.Sleep(200);
                    cmb_stopbit_rs485_1.SelectedIndex = 0;
                }

                // Parity is stored as a character: 'N' selects index 0, 'O' selects 1 and 'E'
                // selects 2. Any other character matches none of the three checks, so the combo
                // box keeps its previous selection.
                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.Parity == 'N')
                {
                    cmb_parity_rs485_1.SelectedIndex = 0;
                }
                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.Parity == 'O')
                {
                    cmb_parity_rs485_1.SelectedIndex = 1;
                }
                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.Parity == 'E')
                {
                    cmb_parity_rs485_1.SelectedIndex = 2;
                }
                // PackTime and OutTime are shown as plain decimal text in the two text boxes.
                txt_timeout_rs485_1.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.PackTime + "";
                txt_outtime_rs485_1.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.OutTime + "";
                // OpenAddressValid holds two flags. Bit 1 (0x02) drives the white-list checkbox
                // and bit 0 (0x01) drives the address-filter checkbox. For example, 3 checks both,
                // 2 checks only the white list and 0 clears both.
                if ((app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.OpenAddressValid & 0x02) == 0x02)
                    cb_rs485_1_white_list_switch.Checked = true;
                else
                    cb_rs485_1_white_list_switch.Checked = false;
                if ((app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart1_Conf.OpenAddressValid & 0x01) == 0x01)
                    cb_rs485_1_addr_filter_switch.Checked = true;
                else
                    cb_rs485_1_addr_filter_switch.Checked = false;
                // 固定为串口2
                cmb_baud_rs485_2.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.BaudRate + "";
                // Port 2 uses the same field-to-control mapping as port 1, reading Usart2_Conf.
                cmb_databit_rs485_2.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.WordLength + "";
                // Same stop-bit rule as port 1: codes 2 to 4 become indexes 0 to 2, and anything
                // else falls back to index 0 with a warning.
                if (temp_stopbit_rs485_2 >= 2 && temp_stopbit_rs485_2 <= 4)
                {
                    cmb_stopbit_rs485_2.SelectedIndex = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.StopBite - 2;
                }
                else
                {
                    Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "停止位读取出问题,已使用默认值！";
                        lb_status.ForeColor = System.Drawing.Color.Red;
                    }));
                    Thread.Sleep(200);
                    cmb_stopbit_rs485_2.SelectedIndex = 0;
                }

                // Parity characters outside 'N', 'O' and 'E' leave this port's parity selection
                // unchanged.
                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.Parity == 'N')
                {
                    cmb_parity_rs485_2.SelectedIndex = 0;
                }
                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.Parity == 'O')
                {
                    cmb_parity_rs485_2.SelectedIndex = 1;
                }
                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.Parity == 'E')
                {
                    cmb_parity_rs485_2.SelectedIndex = 2;
                }
                txt_timeout_rs485_2.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.PackTime + "";
                txt_outtime_rs485_2.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.OutTime + "";
                // 0x02 sets the white-list checkbox and 0x01 sets the address-filter checkbox for
                // port 2.
                if ((app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.OpenAddressValid & 0x02) == 0x02)
                    cb_rs485_2_white_list_switch.Checked = true;
                else
                    cb_rs485_2_white_list_switch.Checked = false;
                if ((app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart2_Conf.OpenAddressValid & 0x01) == 0x01)
                    cb_rs485_2_addr_filter_switch.Checked = true;
                else
                    cb_rs485_2_addr_filter_switch.Checked = false;

                // 固定为串口3
                cmb_baud_rs485_3.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.BaudRate + "";
                // Port 3 follows the same mapping, reading Usart3_Conf.
                cmb_databit_rs485_3.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.WordLength + "";
                // The range test uses the copy taken before Invoke, and the index is computed from
                // the structure field.
                if (temp_stopbit_rs485_3 >= 2 && temp_stopbit_rs485_3 <= 4)
                {
                    cmb_stopbit_rs485_3.SelectedIndex = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.StopBite - 2;
                }
                else
                {
                    Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "停止位读取出问题,已使用默认值！";
                        lb_status.ForeColor = System.Drawing.Color.Red;
                    }));
                    Thread.Sleep(200);
                    cmb_stopbit_rs485_3.SelectedIndex = 0;
                }

                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.Parity == 'N')
                {
                    cmb_parity_rs485_3.SelectedIndex = 0;
                }
                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.Parity == 'O')
                {
                    cmb_parity_rs485_3.SelectedIndex = 1;
                }
                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.Parity == 'E')
                {
                    cmb_parity_rs485_3.SelectedIndex = 2;
                }
                txt_timeout_rs485_3.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.PackTime + "";
                txt_outtime_rs485_3.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.OutTime + "";
                // Bit 1 drives port 3's white list and bit 0 drives its address filter.
                if ((app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.OpenAddressValid & 0x02) == 0x02)
                    cb_rs485_3_white_list_switch.Checked = true;
                else
                    cb_rs485_3_white_list_switch.Checked = false;
                if ((app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.OpenAddressValid & 0x01) == 0x01)
                    cb_rs485_3_addr_filter_switch.Checked = true;
                else
                    cb_rs485_3_addr_filter_switch.Checked = false;

                // 固定为串口4
                cmb_baud_rs485_4.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.BaudRate + "";
                // Port 4 follows the same mapping, reading Usart4_Conf. Its controls are filled
                // even when its group is disabled below.
                cmb_databit_rs485_4.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.WordLength + "";
                // Stop-bit codes 2 to 4 map to indexes 0 to 2. Anything else falls back to index 0
                // with a red status message.
                if (temp_stopbit_rs485_4 >= 2 && temp_stopbit_rs485_4 <= 4)
                {
                    cmb_stopbit_rs485_4.SelectedIndex = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.StopBite - 2;
                }
                else
                {
                    Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "停止位读取出问题,已使用默认值！";
                        lb_status.ForeColor = System.Drawing.Color.Red;
                    }));
                    Thread.Sleep(200);
                    cmb_stopbit_rs485_4.SelectedIndex = 0;
                }

                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.Parity == 'N')
                {
                    cmb_parity_rs485_4.SelectedIndex = 0;
                }
                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.Parity == 'O')
                {
                    cmb_parity_rs485_4.SelectedIndex = 1;
                }
                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.Parity == 'E')
                {
                    cmb_parity_rs485_4.SelectedIndex = 2;
                }
                txt_timeout_rs485_4.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.PackTime + "";
                txt_outtime_rs485_4.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.OutTime + "";
                // Bit 1 drives port 4's white list and bit 0 drives its address filter.
                if ((app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.OpenAddressValid & 0x02) == 0x02)
                    cb_rs485_4_white_list_switch.Checked = true;
                else
                    cb_rs485_4_white_list_switch.Checked = false;
                if ((app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart4_Conf.OpenAddressValid & 0x01) == 0x01)
                    cb_rs485_4_addr_filter_switch.Checked = true;
                else
                    cb_rs485_4_addr_filter_switch.Checked = false;

                // 固定为串口5
                cmb_baud_rs485_5.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.BaudRate + "";
                // Port 5 follows the same mapping, reading Usart5_Conf. Like port 4, it is filled
                // whatever the channel count is.
                cmb_databit_rs485_5.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.WordLength + "";
                // Same range check: codes 2 to 4 become indexes 0 to 2, and other codes fall back
                // to index 0.
                if (temp_stopbit_rs485_5 >= 2 && temp_stopbit_rs485_5 <= 4)
                {
                    cmb_stopbit_rs485_5.SelectedIndex = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.StopBite - 2;
                }
                else
                {
                    Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "停止位读取出问题,已使用默认值！";
                        lb_status.ForeColor = System.Drawing.Color.Red;
                    }));
                    Thread.Sleep(200);
                    cmb_stopbit_rs485_5.SelectedIndex = 0;
                }

                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.Parity == 'N')
                {
                    cmb_parity_rs485_5.SelectedIndex = 0;
                }
                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.Parity == 'O')
                {
                    cmb_parity_rs485_5.SelectedIndex = 1;
                }
                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.Parity == 'E')
                {
                    cmb_parity_rs485_5.SelectedIndex = 2;
                }
                txt_timeout_rs485_5.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.PackTime + "";
                txt_outtime_rs485_5.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.OutTime + "";
                // Bit 1 drives port 5's white list and bit 0 drives its address filter.
                if ((app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.OpenAddressValid & 0x02) == 0x02)
                    cb_rs485_5_white_list_switch.Checked = true;
                else
                    cb_rs485_5_white_list_switch.Checked = false;
                if ((app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.OpenAddressValid & 0x01) == 0x01)
                    cb_rs485_5_addr_filter_switch.Checked = true;
                else
                    cb_rs485_5_addr_filter_switch.Checked = false;

                // 偏移地址固定显示
                txt_Addr_Offset.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Addr_Offset + "";
                // Only run modes 3 and 4 have radio buttons. Any other stored value shows a red
                // warning and selects mode 3.
                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.RunModel == 3)
                {
                    rb_runmodel_3.Checked = true;
                }
                else if (app_TransmitDef_Union.App_transmit.appConfTypeDef.RunModel == 4)
                {
                    rb_runmodel_4.Checked = true;
                }
                else
                {
                    Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "运行模式读取出问题，使用默认值。";
                        lb_status.ForeColor = System.Drawing.Color.Red;
                    }));
                    Thread.Sleep(200);
                    rb_runmodel_3.Checked = true;
                }
                // Only address lengths 1 and 2 are shown as stored. Any other value, including 0,
                // displays "1".
                if (app_TransmitDef_Union.App_transmit.appConfTypeDef.Address_length == 0x01 || app_TransmitDef_Union.App_transmit.appConfTypeDef.Address_length == 0x02)
                {
                    cmb_addr_length.Text = app_TransmitDef_Union.App_transmit.appConfTypeDef.Address_length + "";
                }
                else
                {
                    cmb_addr_length.Text = "1";
                }
                // With two channels, groups 2 and 3 are enabled and groups 4 and 5 are disabled.
                if (UtilParam.DEV_TYPE == 2)
                {
                    gb_rs_485_2.Enabled = true;
                    gb_rs_485_3.Enabled = true;
                    gb_rs_485_4.Enabled = false;
                    gb_rs_485_5.Enabled = false;
                    // A fresh list is built each time. Its first entry, "不设置", means no priority
                    // channel, and it occupies index 0.
                    IList<string> cmbDataSource = new List<string>();
                    cmbDataSource.Add("不设置");
                    // Adds CH2 up to CH(DEV_TYPE + 1). For DEV_TYPE 2 the list becomes "不设置", CH2,
                    // CH3, which is three entries.
                    for (int i = 0; i < UtilParam.DEV_TYPE; i++)
                    {
                        cmbDataSource.Add("CH" + (i + 2));
                    }  
                    // The index is set after the list is bound so that it refers to the new
                    // entries.
                    cmb_priority_Channel.DataSource = cmbDataSource;
                    // Priority_Channel is used directly as a list index: 0 means none and 1 means
                    // CH2. A value at or above the entry count, 3 for two channels, shows 0.
                    cmb_priority_Channel.SelectedIndex = app_TransmitDef_Union.App_transmit.appConfTypeDef.Priority_Channel < cmbDataSource.Count ? app_TransmitDef_Union.App_transmit.appConfTypeDef.Priority_Channel : 0;
                }
                else if (UtilParam.DEV_TYPE == 4)
                {
                    // With four channels, all four port groups from 2 to 5 are enabled.
                    gb_rs_485_2.Enabled = true;
                    gb_rs_485_3.Enabled = true;
                    gb_rs_485_4.Enabled = true;
                    gb_rs_485_5.Enabled = true;
                    IList<string> cmbDataSource = new List<string>();
                    cmbDataSource.Add("不设置");
                    // For DEV_TYPE 4 the list becomes "不设置", CH2, CH3, CH4, CH5, which is five
                    // entries, so stored values 0 to 4 are shown as they are.
                    for (int i = 0; i < UtilParam.DEV_TYPE; i++)
                    {
                        cmbDataSource.Add("CH" + (i + 2));
                    } 
                    cmb_priority_Channel.DataSource = cmbDataSource;
                    // Any Priority_Channel value of 5 or more displays entry 0.
                    cmb_priority_Channel.SelectedIndex = app_TransmitDef_Union.App_transmit.appConfTypeDef.Priority_Channel < cmbDataSource.Count ? app_TransmitDef_Union.App_transmit.appConfTypeDef.Priority_Channel : 0;
                }
                else
                {
                    // Any other channel count disables port groups 2 to 5. In that case the
                    // priority combo box is not rebound and keeps its earlier items and selection.
                    gb_rs_485_2.Enabled = false;
                    gb_rs_485_3.Enabled = false;
                    gb_rs_485_4.Enabled = false;
                    gb_rs_485_5.Enabled = false;
                }
            }));
        }
    }
}
