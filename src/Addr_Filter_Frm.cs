/*
 * Dialog that edits one channel's 16 mask and address pairs. The constructor picks that channel's
 * configuration from the shared image held by Form1 and adds one grid row per pair. 确定 parses
 * every row before anything is written back, and 取消 leaves the arrays as they were; the caller
 * reads DialogResult to know which happened.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RS485_HUB.struct_t;

namespace RS485_HUB
{
    /// <summary>
    /// 地址掩码配置：编辑端口的 AddrMask 与 Addr 列表
    /// </summary>
    public class Addr_Filter_Frm : Form
    {
        private DataGridView dgv_addr_filter;
        private DataGridViewTextBoxColumn col_index;
        private DataGridViewTextBoxColumn col_mask;
        private DataGridViewTextBoxColumn col_addr;
        private Button btn_ok;
        private Button btn_cancel;

        // 当前编辑的端口配置
        private USART_ConfTypeDef usart_conf;

        public Addr_Filter_Frm(int port)
        {
            InitializeComponent();
            APP_ConfTypeDef conf = Form1.app_TransmitDef_Union.App_transmit.appConfTypeDef;
            // port is 1-based: 1 selects Usart1_Conf and 5 selects Usart5_Conf, while any other
            // value throws IndexOutOfRangeException.
            usart_conf = new USART_ConfTypeDef[] { conf.Usart1_Conf, conf.Usart2_Conf, conf.Usart3_Conf, conf.Usart4_Conf, conf.Usart5_Conf }[port - 1];
            this.Text = "RS-485 CH" + port + " 地址掩码配置";
            for (int i = 0; i < UtilParam.MASK_LIST_SIZE; i++)
            {
                dgv_addr_filter.Rows.Add(i + 1, usart_conf.AddrMask[i] + "", usart_conf.Addr[i] + "");
            }
        }

        //确定：全部校验通过才写回
        private void btn_ok_Click(object sender, EventArgs e)
        {
            // Parsed values go into scratch arrays first, so a bad row returns with the
            // configuration unchanged.
            ushort[] mask = new ushort[UtilParam.MASK_LIST_SIZE];
            ushort[] addr = new ushort[UtilParam.MASK_LIST_SIZE];
            for (int i = 0; i < UtilParam.MASK_LIST_SIZE; i++)
            {
                // Value + "" turns an empty cell into "", which fails to parse, as do negative
                // numbers and values above 65535 such as 70000.
                if (!ushort.TryParse(dgv_addr_filter.Rows[i].Cells[1].Value + "", out mask[i])
                    || !ushort.TryParse(dgv_addr_filter.Rows[i].Cells[2].Value + "", out addr[i]))
                {
                    MessageBoxEx.Show(this, "第" + (i + 1) + "行的值必须是0-65535的数字!", "温馨提示");
                    return;
                }
            }
            // CopyTo fills the existing arrays in place rather than replacing them.
            mask.CopyTo(usart_conf.AddrMask, 0);
            addr.CopyTo(usart_conf.Addr, 0);
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        //取消
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void InitializeComponent()
        {
            dgv_addr_filter = new DataGridView();
            col_index = new DataGridViewTextBoxColumn();
            col_mask = new DataGridViewTextBoxColumn();
            col_addr = new DataGridViewTextBoxColumn();
            btn_ok = new Button();
            btn_cancel = new Button();
            ((System.ComponentModel.ISupportInitialize)dgv_addr_filter).BeginInit();
            this.SuspendLayout();
            // dgv_addr_filter
            dgv_addr_filter.AllowUserToAddRows = false;
            dgv_addr_filter.AllowUserToDeleteRows = false;
            dgv_addr_filter.BackgroundColor = SystemColors.ButtonHighlight;
            dgv_addr_filter.Columns.AddRange(new DataGridViewColumn[] { col_index, col_mask, col_addr });
            dgv_addr_filter.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            dgv_addr_filter.Location = new Point(12, 12);
            dgv_addr_filter.Name = "dgv_addr_filter";
            dgv_addr_filter.RowHeadersVisible = false;
            dgv_addr_filter.RowTemplate.Height = 23;
            dgv_addr_filter.Size = new Size(300, 420);
            dgv_addr_filter.TabIndex = 0;
            // col_index
            col_index.HeaderText = "序号";
            col_index.Name = "col_index";
            col_index.ReadOnly = true;
            col_index.Width = 60;
            // col_mask
            col_mask.HeaderText = "掩码";
            col_mask.Name = "col_mask";
            col_mask.Width = 110;
            // col_addr
            col_addr.HeaderText = "地址";
            col_addr.Name = "col_addr";
            col_addr.Width = 110;
            // btn_ok
            btn_ok.Cursor = Cursors.Hand;
            btn_ok.Font = new Font("微软雅黑", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            btn_ok.Location = new Point(60, 442);
            btn_ok.Name = "btn_ok";
            btn_ok.Size = new Size(85, 32);
            btn_ok.TabIndex = 1;
            btn_ok.Text = "确定";
            btn_ok.UseVisualStyleBackColor = true;
            btn_ok.Click += new EventHandler(btn_ok_Click);
            // btn_cancel
            btn_cancel.Cursor = Cursors.Hand;
            btn_cancel.Font = new Font("微软雅黑", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            btn_cancel.Location = new Point(180, 442);
            btn_cancel.Name = "btn_cancel";
            btn_cancel.Size = new Size(85, 32);
            btn_cancel.TabIndex = 2;
            btn_cancel.Text = "取消";
            btn_cancel.UseVisualStyleBackColor = true;
            btn_cancel.Click += new EventHandler(btn_cancel_Click);
            // Addr_Filter_Frm
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ButtonHighlight;
            this.ClientSize = new Size(324, 486);
            this.Controls.Add(dgv_addr_filter);
            this.Controls.Add(btn_ok);
            this.Controls.Add(btn_cancel);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Addr_Filter_Frm";
            this.StartPosition = FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)dgv_addr_filter).EndInit();
            this.ResumeLayout(false);
        }
    }
}
