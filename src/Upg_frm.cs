/*
 * Upgrade dialog that sends a firmware file to the device over its own serial port. Clicking 开始升级
 * reads the whole file, then starts upg_thread, which opens the port from UtilParam's current
 * connection settings, sends the file in 520-byte frames and waits for each frame's echo before
 * sending the next. Progress and the final message return to the UI thread through Invoke. The
 * port stays open between runs and is closed only in FormClosing, which also clears
 * UtilParam.upg_status and calls back into the main window.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace RS485_HUB
{
    /// <summary>
    /// 固件升级：按升级帧把固件文件发送给设备
    /// </summary>
    public class Upg_frm : Form
    {
        private Label lb_file;
        private TextBox txt_upg_file;
        private Button btn_choose;
        private Button btn_upg;
        private ProgressBar pb_upg;
        private Label lb_upg_status;

        private Form1 form1;                        // 主窗口，关闭时由它重新打开连接
        private SerialPort serial_upg = new SerialPort();   // 升级用串口
        /// <summary>
        /// The whole image is loaded on the UI thread before the worker starts; the worker only
        /// reads it.
        /// </summary>
        private byte[] upg_data;

        public Upg_frm(Form1 owner)
        {
            InitializeComponent();
            form1 = owner;
            // Prefills the last file used, which btn_upg_Click stores in UtilParam.upg_file_url.
            txt_upg_file.Text = UtilParam.upg_file_url;
            lb_upg_status.Text = "";
        }

        //选择固件文件
        private void btn_choose_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Multiselect = false;
            openFile.Title = "请选择固件文件";
            openFile.Filter = "bin|*.bin|所有文件(*.*)|*.*";
            if (openFile.ShowDialog() == DialogResult.OK)
            {
                txt_upg_file.Text = openFile.FileName;
            }
        }

        //开始升级
        private void btn_upg_Click(object sender, EventArgs e)
        {
            if (!File.Exists(txt_upg_file.Text))
            {
                lb_upg_status.Text = "升级失败，固件文件不存在!";
                lb_upg_status.ForeColor = Color.Red;
                return;
            }
            UtilParam.upg_file_url = txt_upg_file.Text;
            upg_data = File.ReadAllBytes(txt_upg_file.Text);
            // Stays disabled until the worker's final Invoke, so this button cannot start a second
            // upgrade thread while one is running.
            btn_upg.Enabled = false;
            pb_upg.Value = 0;
            lb_upg_status.Text = "升级中...";
            lb_upg_status.ForeColor = Color.Blue;
            Thread thread = new Thread(upg_thread);
            thread.Start();
        }

        // 升级线程：每帧 头9 + 数据520(不足补0xFF) + CRC2 + 尾2，设备回显前9字节 + 尾
        private void upg_thread()
        {
            string result = "升级成功!";
            try
            {
                if (!serial_upg.IsOpen)
                {
                    serial_upg.PortName = UtilParam.CUR_UART;
                    serial_upg.BaudRate = UtilParam.CUR_BAUD;
                    // Any parity text other than "ODD" or "EVEN" gives Parity.None, and stop bits
                    // likewise fall back to One; a non-numeric CUR_DATABITS makes int.Parse throw,
                    // which ends in the catch below.
                    serial_upg.Parity = UtilParam.CUR_PARITY.Equals("ODD") ? Parity.Odd : UtilParam.CUR_PARITY.Equals("EVEN") ? Parity.Even : Parity.None;
                    serial_upg.StopBits = UtilParam.CUR_STOPBITS.Equals("1.5") ? StopBits.OnePointFive : UtilParam.CUR_STOPBITS.Equals("2") ? StopBits.Two : StopBits.One;
                    serial_upg.DataBits = int.Parse(UtilParam.CUR_DATABITS);
                    serial_upg.RtsEnable = true;
                    serial_upg.Open();
                }
                // Ceiling division: a 1100-byte file gives 3 frames carrying 520, 520 and 60
                // bytes.
                int count = (upg_data.Length + UtilParam.WRITE_PACKAGE_EVERY - 1) / UtilParam.WRITE_PACKAGE_EVERY;
                // Stops after the first failed frame, because result then no longer equals the
                // success text.
                for (int i = 0; i < count && result.Equals("升级成功!"); i++)
                {
                    int len = Math.Min(UtilParam.WRITE_PACKAGE_EVERY, upg_data.Length - i * UtilParam.WRITE_PACKAGE_EVERY);
                    byte[] frame = new byte[UtilParam.READ_PACKAGE_EVERY_I];
                    byte[] body = new byte[UtilParam.WRITE_PACKAGE_EVERY];
                    for (int j = 0; j < body.Length; j++)
                    {
                        // Unused bytes in the last frame are 0xFF; in the 60-byte example that is
                        // 460 bytes of padding.
                        body[j] = j < len ? upg_data[i * UtilParam.WRITE_PACKAGE_EVERY + j] : (byte)0xFF;
                    }
                    // Header: two fixed bytes, the write and upgrade commands, a flag that is 0 on
                    // the last frame and 1 otherwise, then the frame index and the real length,
                    // each big-endian. The third frame above (i = 2, 60 bytes) therefore ends 00
                    // 00 02 00 3C.
                    byte[] head = { 0x68, 0x3A, UtilParam.WRITE_CMD, UtilParam.UPG_CMD, (byte)(i == count - 1 ? 0x00 : 0x01), (byte)(i >> 8), (byte)i, (byte)(len >> 8), (byte)len };
                    head.CopyTo(frame, 0);
                    body.CopyTo(frame, UtilParam.data_head_z);
                    // The checksum covers only the 520-byte data block, not the header, and sits
                    // just before the two tail bytes.
                    CRC.CRC16(body).CopyTo(frame, frame.Length - 4);
                    frame[frame.Length - 2] = 0x45;
                    frame[frame.Length - 1] = 0x2E;

                    // Drops stale bytes so that the reply read next belongs to this frame.
                    serial_upg.DiscardInBuffer();
                    serial_upg.Write(frame, 0, frame.Length);

                    // 等待应答，最多 MAX_TIME 次
                    byte[] answer = new byte[UtilParam.save_success_len_cust];
                    int got = 0;
                    // Each empty poll sleeps at least 1 ms, so MAX_TIME 2000 allows about 2 s or
                    // more per frame; partial reads add up in answer.
                    for (int t = 0; t < UtilParam.MAX_TIME && got < answer.Length; t++)
                    {
                        if (serial_upg.BytesToRead > 0)
                            got += serial_upg.Read(answer, got, Math.Min(serial_upg.BytesToRead, answer.Length - got));
                        else
                            Util.delayUs(1);
                    }
                    // A valid reply is exactly 11 bytes, ends in the same tail as the frame and
                    // echoes all 9 header bytes.
                    bool ok = got == answer.Length && answer[answer.Length - 2] == 0x45 && answer[answer.Length - 1] == 0x2E;
                    for (int k = 0; k < head.Length; k++)
                    {
                        ok = ok && answer[k] == head[k];
                    }
                    if (!ok)
                    {
                        result = "升级失败，第" + (i + 1) + "包无应答或应答错误!";
                    }
                    // The bar moves on even for a failed frame, before the loop exits.
                    int percent = (i + 1) * 100 / count;
                    this.Invoke(new EventHandler(delegate { pb_upg.Value = percent; }));
                }
            }
            catch (Exception ex)
            {
                result = "升级失败,异常" + ex.Message;
            }
            // A separate try block: Invoke throws once the form has been disposed, and that case
            // is swallowed.
            try
            {
                this.Invoke(new EventHandler(delegate
                {
                    lb_upg_status.Text = result;
                    lb_upg_status.ForeColor = result.Equals("升级成功!") ? Color.Blue : Color.Red;
                    btn_upg.Enabled = true;
                }));
            }
            catch (Exception)
            {
                // 窗口已关闭
            }
        }

        //关闭：释放升级串口，恢复主窗口的连接
        private void Upg_frm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the port while upg_thread is still sending makes its next port call throw,
            // which lands in the worker's catch.
            if (serial_upg.IsOpen)
            {
                serial_upg.Close();
            }
            UtilParam.upg_status = 0;
            form1.open_serial_upg_close();
        }

        private void InitializeComponent()
        {
            lb_file = new Label();
            txt_upg_file = new TextBox();
            btn_choose = new Button();
            btn_upg = new Button();
            pb_upg = new ProgressBar();
            lb_upg_status = new Label();
            this.SuspendLayout();
            // lb_file
            lb_file.AutoSize = true;
            lb_file.Font = new Font("微软雅黑", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            lb_file.Location = new Point(12, 22);
            lb_file.Name = "lb_file";
            lb_file.Size = new Size(70, 20);
            lb_file.TabIndex = 0;
            lb_file.Text = "固件文件:";
            // txt_upg_file
            txt_upg_file.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            txt_upg_file.Location = new Point(88, 20);
            txt_upg_file.Name = "txt_upg_file";
            txt_upg_file.Size = new Size(300, 23);
            txt_upg_file.TabIndex = 1;
            // btn_choose
            btn_choose.Cursor = Cursors.Hand;
            btn_choose.Font = new Font("微软雅黑", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            btn_choose.Location = new Point(398, 16);
            btn_choose.Name = "btn_choose";
            btn_choose.Size = new Size(85, 32);
            btn_choose.TabIndex = 2;
            btn_choose.Text = "选择文件";
            btn_choose.UseVisualStyleBackColor = true;
            btn_choose.Click += new EventHandler(btn_choose_Click);
            // pb_upg
            pb_upg.Location = new Point(16, 62);
            pb_upg.Name = "pb_upg";
            pb_upg.Size = new Size(372, 23);
            pb_upg.TabIndex = 3;
            // btn_upg
            btn_upg.Cursor = Cursors.Hand;
            btn_upg.Font = new Font("微软雅黑", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            btn_upg.Location = new Point(398, 58);
            btn_upg.Name = "btn_upg";
            btn_upg.Size = new Size(85, 32);
            btn_upg.TabIndex = 4;
            btn_upg.Text = "开始升级";
            btn_upg.UseVisualStyleBackColor = true;
            btn_upg.Click += new EventHandler(btn_upg_Click);
            // lb_upg_status
            lb_upg_status.Font = new Font("微软雅黑", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            lb_upg_status.Location = new Point(12, 98);
            lb_upg_status.Name = "lb_upg_status";
            lb_upg_status.Size = new Size(471, 29);
            lb_upg_status.TabIndex = 5;
            lb_upg_status.TextAlign = ContentAlignment.MiddleLeft;
            // Upg_frm
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ButtonHighlight;
            this.ClientSize = new Size(495, 136);
            this.Controls.Add(lb_file);
            this.Controls.Add(txt_upg_file);
            this.Controls.Add(btn_choose);
            this.Controls.Add(pb_upg);
            this.Controls.Add(btn_upg);
            this.Controls.Add(lb_upg_status);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Upg_frm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "固件升级";
            this.FormClosing += new FormClosingEventHandler(Upg_frm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
