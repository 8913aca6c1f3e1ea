/*
 * Modal about dialog that shows UtilParam's title and version joined into one label, and closes
 * with DialogResult.OK when the button is pressed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RS485_HUB
{
    /// <summary>
    /// 版本信息
    /// </summary>
    public class About_frm : Form
    {
        private Label lb_version;
        private Button btn_ok;

        public About_frm()
        {
            InitializeComponent();
            lb_version.Text = UtilParam.title_info + UtilParam.ver;
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void InitializeComponent()
        {
            lb_version = new Label();
            btn_ok = new Button();
            this.SuspendLayout();
            // lb_version
            lb_version.Font = new Font("微软雅黑", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            lb_version.Location = new Point(12, 20);
            lb_version.Name = "lb_version";
            lb_version.Size = new Size(360, 29);
            lb_version.TabIndex = 0;
            lb_version.TextAlign = ContentAlignment.MiddleCenter;
            // btn_ok
            btn_ok.Cursor = Cursors.Hand;
            btn_ok.Font = new Font("微软雅黑", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            btn_ok.Location = new Point(149, 64);
            btn_ok.Name = "btn_ok";
            btn_ok.Size = new Size(85, 32);
            btn_ok.TabIndex = 1;
            btn_ok.Text = "确定";
            btn_ok.UseVisualStyleBackColor = true;
            btn_ok.Click += new EventHandler(btn_ok_Click);
            // About_frm
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ButtonHighlight;
            this.ClientSize = new Size(384, 110);
            this.Controls.Add(lb_version);
            this.Controls.Add(btn_ok);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About_frm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "版本信息";
            this.ResumeLayout(false);
        }
    }
}
