/*
 * Event handlers on the main form open the per-port address filter and whitelist dialogs for RS485
 * ports 2 to 5, the upgrade and about windows, rebuild the serial port list, store the chosen
 * address length, and export the current configuration as a hex text file. State is shared through
 * UtilParam flags and app_TransmitDef_Union.App_transmit. The upgrade path requires CONSTATUS to
 * be nonzero and close_serial to succeed before it sets upg_status and shows Upg_frm. Export
 * requires READSTATUS to equal 1, which the flag check treats as a completed read.
 */
using RS485_HUB.struct_t;
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

namespace RS485_HUB
{
    public partial class Form1 : Form
    {
        //添加到排序RS485-2
        private void btn_addr_filter_rs485_2_Click(object sender, EventArgs e)
        {
            // The port number given to the constructor matches the button, so one dialog class
            // serves ports 2 to 5; the OK result leads to no further step in this handler.
            Addr_Filter_Frm addr_Filter_Frm = new Addr_Filter_Frm(2);
            if (DialogResult.OK == addr_Filter_Frm.ShowDialog())
            {

            }

        }
        //添加到排序RS485-3
        private void btn_addr_filter_rs485_3_Click(object sender, EventArgs e)
        {
            Addr_Filter_Frm addr_Filter_Frm = new Addr_Filter_Frm(3);
            if (DialogResult.OK == addr_Filter_Frm.ShowDialog())
            {

            }
        }
        //添加到排序RS485-4
        private void btn_addr_filter_rs485_4_Click(object sender, EventArgs e)
        {
            Addr_Filter_Frm addr_Filter_Frm = new Addr_Filter_Frm(4);
            if (DialogResult.OK == addr_Filter_Frm.ShowDialog())
            {

            }

        }
        //添加到排序RS485-5
        private void btn_addr_filter_rs485_5_Click(object sender, EventArgs e)
        {
            Addr_Filter_Frm addr_Filter_Frm = new Addr_Filter_Frm(5);
            if (DialogResult.OK == addr_Filter_Frm.ShowDialog())
            {

            }
        }

        //白名单设置RS485-2
        private void btn_white_list_rs485_2_Click(object sender, EventArgs e)
        {
            // The whitelist dialogs follow the same pattern: the port number is passed in, and the
            // handler does nothing more after the dialog closes.
            White_List_Frm white_List_Frm = new White_List_Frm(2);
            if (DialogResult.OK == white_List_Frm.ShowDialog())
            {

            }
        }
        //白名单设置RS485-3
        private void btn_white_list_rs485_3_Click(object sender, EventArgs e)
        {
            White_List_Frm white_List_Frm = new White_List_Frm(3);
            if (DialogResult.OK == white_List_Frm.ShowDialog())
            {

            }
        }
        //白名单设置RS485-4
        private void btn_white_list_rs485_4_Click(object sender, EventArgs e)
        {
            White_List_Frm white_List_Frm = new White_List_Frm(4);
            if (DialogResult.OK == white_List_Frm.ShowDialog())
            {

            }
        }
        //白名单设置RS485-5
        private void btn_white_list_rs485_5_Click(object sender, EventArgs e)
        {
            White_List_Frm white_List_Frm = new White_List_Frm(5);
            if (DialogResult.OK == white_List_Frm.ShowDialog())
            {

            }
        }
        //升级
        private void toolsm_upg_Click(object sender, EventArgs e)
        {
            // The status label is cleared first, so a stale message never stays next to the result
            // of this attempt.
            lb_status.Text = "";
            try
            {
                if (UtilParam.CONSTATUS == 0)//没连接串口
                {
                    this.Invoke(new EventHandler(delegate
                    {
                        lb_status.Text = "打开升级失败，连接未打开！";
                        lb_status.ForeColor = Color.Red;
                    }));
                    return;
                }

                // The connection is closed before the upgrade window opens; a return value of 0
                // ends the attempt with a message box, and upg_status is left unchanged.
                int i = close_serial();
                if (0 == i)
                {
                    MessageBoxEx.Show(this, "打开升级失败");
                    return;
                }

                // upg_status is set before Upg_frm is built, and the form receives this window as
                // its argument.
                UtilParam.upg_status = 1;
                Upg_frm upg_frm = new Upg_frm(this);
                if (DialogResult.Cancel == upg_frm.ShowDialog())
                {

                }
            }
            catch (Exception)
            {
                // Any exception from closing the port or building the dialog ends up here and is
                // reported through a message box.
                MessageBoxEx.Show(this,"打开升级窗口失败");
            }
        }
        //版本检查
        private void tsm_version_Click(object sender, EventArgs e)
        {
            About_frm about_frm = new About_frm();
            if (DialogResult.Cancel == about_frm.ShowDialog())
            {

            }
        }
        //刷新串口
        private void pictureBox_reflash_Click(object sender, EventArgs e)
        {

            try
            {
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.Text = "";
                    lb_status.ForeColor = Color.Blue;
                }));
                // The combo box is rebuilt from the current system port list on each click, so
                // ports that have disappeared are dropped.
                cm_serialport.Items.Clear();
                string[] portNames = SerialPort.GetPortNames();
                foreach (var item in portNames)
                {
                    cm_serialport.Items.Add(item);
                }
                // If at least one port is found, the first is selected; with none, the text is
                // cleared so no old port name remains.
                if (portNames.Length != 0)
                {
                    cm_serialport.SelectedIndex = 0;
                }
                else
                {
                    cm_serialport.Text = "";
                }
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.Text = "刷新串口完成";
                    lb_status.ForeColor = Color.Blue;
                }));
            }
            catch (Exception)
            {
                this.Invoke(new EventHandler(delegate
                {
                    lb_status.Text = "刷新串口失败";
                    lb_status.ForeColor = Color.Red;
                }));
            }
            
        }

        private void cmb_addr_length_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {              
                // Text such as "2" parses to 2, while text that is not a number or is above 255
                // throws, and the catch then leaves the previous Address_length unchanged.
                byte addr_length = byte.Parse(cmb_addr_length.Text);
                app_TransmitDef_Union.App_transmit.appConfTypeDef.Address_length = addr_length;
            }
            catch (Exception)
            {
            }
           
        }

        private void cmb_databit_rs485_2_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
        private void btn_export_Click(object sender, EventArgs e)
        {
            lb_status.Text = "";
            if (UtilParam.READSTATUS != 1 )//没有进行读取操作
            {
                lb_status.Text = "导出失败，请先进行读取操作！";
                lb_status.ForeColor = Color.Red;
                return;
            }
            // The configuration is serialized to bytes and then turned into a hex string over its
            // full length; that string is the file content.
            byte[] configData = app_TransmitDef_Union.App_transmit.Serialize();
            string configDataStr = Util.ByteToHexStr(configData, configData.Length);

            // The format gives a 14-digit timestamp, year down to seconds, which is placed in the
            // suggested file name.
            string name = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = "请选择文件";
            sfd.Filter = "所有文件(*.*)|*.*|dc|*.dc";
            sfd.FileName = "RS485_HUD_" + name + ".dc";

            string stAllPath = "";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                stAllPath = sfd.FileName;
            }
            else
            {
                return;
            }
            // A cancelled dialog or an empty path both leave without writing anything.
            if (stAllPath.Equals(""))
            {
                return;
            }
            try
            {
                 // Both branches open the file with FileMode.Create, which truncates an existing
                 // file. A new file gets the hex string with no line ending, while an existing one
                 // gets it followed by a newline from WriteLine.
                 if (!File.Exists(stAllPath))
                 {
                     FileStream fs1 = new FileStream(stAllPath, FileMode.Create, FileAccess.Write);//创建写入文件 
                     StreamWriter sw = new StreamWriter(fs1);
                     sw.Write(configDataStr);
                     fs1.Flush();
                     sw.Close();
                     fs1.Close();
                 }
                 else
                 {
                     FileStream fs1 = new FileStream(stAllPath, FileMode.Create, FileAccess.Write);//创建写入文件 
                     StreamWriter sw = new StreamWriter(fs1);
                     sw.WriteLine(configDataStr);
                     sw.Close();
                     fs1.Close();
                 }
                // The message shows the full path, and the text in parentheses says the file holds
                // the most recent settings.
                lb_status.Text = "导出完成（导出内容为最近一次的设置内容）,文件已导出到 " + stAllPath + " .";
                lb_status.ForeColor = Color.Red;
            }
            catch (Exception)
            {
                lb_status.Text = "导出异常";
                lb_status.ForeColor = Color.Red;
            }
            
            
        }

        private void btn_import_Click(object sender, EventArgs e)
        {

        }

        private void tsm_import_Click(object sender, EventArgs e)
        {
            // The menu item hands off to import_m.
            import_m();
        }

        private void tsm_export_Click(object sender, EventArgs e)
        {
            // The menu item hands off to export_m.
            export_m();
        }

        private void button1_Click(object sender, EventArgs e)
        {

        }

        private void btn_addr_filter_rs485_2_KeyPress(object sender, KeyPressEventArgs e)
        {
             

        }

        private void btn_addr_filter_rs485_2_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// This is the usual Windows Forms dispose pattern: the components container is released
        /// only when disposing is true, and the base Form then releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
