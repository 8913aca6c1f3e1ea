/*
 * Drives the mask and white-list dialogs from the main window, types into their grids, presses OK
 * or Cancel, and checks the configuration read through Conf. It also checks that the settings
 * image survives a hex export and import. Conf reads a static field of Form1, so every form and
 * every test here shares one configuration. The zero-sum checks only hold if no earlier step wrote
 * those lists.
 */
using System.Linq;
using System.Windows.Forms;
using RS485_HUB.struct_t;
using Xunit;

namespace RS485_HUB.Tests
{
    /// <summary>
    /// The 配置 buttons of the mask and white-list dialogs, and the settings file's hex text.
    /// </summary>
    public class DialogTests
    {
        static APP_ConfTypeDef Conf => Form1.app_TransmitDef_Union.App_transmit.appConfTypeDef;

        /// <summary>Opens the dialog from the main window's button, as a user does.</summary>
        static Form OpenDialog<T>(Form1 form, string handler) where T : Form
        {
            Ui.Post(() => Ui.Call(form, handler));
            return Ui.WaitForm(f => f is T);
        }

        // types the value into the cell through the grid's editor, as a user does
        static void SetCell(Form dialog, string grid, int row, int column, string value) => Ui.Run(() =>
        {
            DataGridView dgv = Ui.Get<DataGridView>(dialog, grid);
            // Selecting the cell first makes BeginEdit open the editor on that cell, and EndEdit
            // commits the typed text, so the dialog's own parsing sees it as user input.
            dgv.CurrentCell = dgv.Rows[row].Cells[column];
            dgv.BeginEdit(true);
            dgv.EditingControl.Text = value;
            dgv.EndEdit();
        });

        [Fact]
        public void Mask_dialog_writes_port_3_lists_only()
        {
            Form1 form = Ui.Make(() => new Form1());
            Form dialog = OpenDialog<Addr_Filter_Frm>(form, "btn_addr_filter_rs485_3_Click");
            // These cells land in AddrMask[0] and Addr[15], as the asserts require; 65535 is
            // accepted here, while 65536 is refused in a later test.
            SetCell(dialog, "dgv_addr_filter", 0, 1, "65535");
            SetCell(dialog, "dgv_addr_filter", 15, 2, "300");

            Ui.Click(dialog, "btn_ok_Click");

            Assert.Equal(DialogResult.OK, Ui.Run(() => dialog.DialogResult));
            Assert.Equal(65535, Conf.Usart3_Conf.AddrMask[0]);
            Assert.Equal(300, Conf.Usart3_Conf.Addr[15]);
            // The combined totals equal just the two typed values, so no other entry of port 3's
            // lists was written.
            Assert.Equal(65535 + 300, Conf.Usart3_Conf.AddrMask.Sum(v => v) + Conf.Usart3_Conf.Addr.Sum(v => v));
            Assert.All(new[] { Conf.Usart2_Conf, Conf.Usart4_Conf }, c => Assert.Equal(0, c.AddrMask.Sum(v => v) + c.Addr.Sum(v => v)));
            Assert.Equal(0, Conf.Usart3_Conf.WhiteList.Sum(v => v));
        }

        [Fact]
        public void White_list_dialog_writes_port_4_list_and_cancel_leaves_it()
        {
            Form1 form = Ui.Make(() => new Form1());
            Form dialog = OpenDialog<White_List_Frm>(form, "btn_white_list_rs485_4_Click");
            SetCell(dialog, "dgv_white_list", 31, 1, "1234");
            Ui.Click(dialog, "btn_ok_Click");

            dialog = OpenDialog<White_List_Frm>(form, "btn_white_list_rs485_4_Click");
            // Reopening loads the saved list back into the grid; appending an empty string turns a
            // null cell value into text.
            Assert.Equal("1234", Ui.Run(() => Ui.Get<DataGridView>(dialog, "dgv_white_list").Rows[31].Cells[1].Value + ""));
            SetCell(dialog, "dgv_white_list", 0, 1, "7");
            Ui.Click(dialog, "btn_cancel_Click");

            // Cancel discards the 7 typed into row 0, so the saved list keeps only the 1234.
            Assert.Equal(1234, Conf.Usart4_Conf.WhiteList[31]);
            Assert.Equal(0, Conf.Usart4_Conf.WhiteList[0]);
            // Port 4's white-list dialog must touch neither port 4's mask nor port 5's white list.
            Assert.Equal(0, Conf.Usart4_Conf.AddrMask.Sum(v => v) + Conf.Usart5_Conf.WhiteList.Sum(v => v));
        }

        [Fact]
        public void A_value_out_of_range_is_refused_and_the_dialog_stays_open()
        {
            Form1 form = Ui.Make(() => new Form1());
            Form dialog = OpenDialog<Addr_Filter_Frm>(form, "btn_addr_filter_rs485_2_Click");
            SetCell(dialog, "dgv_addr_filter", 0, 1, "12");
            // 65536 is one past the largest accepted value, so OK must refuse the whole table,
            // including the valid 12.
            SetCell(dialog, "dgv_addr_filter", 3, 2, "65536");

            Ui.Post(() => Ui.Call(dialog, "btn_ok_Click"));
            Form message = Ui.WaitForm(f => f.Text == "温馨提示");
            Assert.NotNull(message);
            Ui.Run(() => message.Close());

            // The dialog stays visible, and nothing reaches port 2's configuration until the
            // values are valid.
            Assert.True(Ui.Run(() => dialog.Visible));
            Assert.Equal(0, Conf.Usart2_Conf.AddrMask[0]);
            Ui.Click(dialog, "btn_cancel_Click");
        }

        [Fact]
        public void Exported_text_imports_to_the_same_image()
        {
            // (byte)(i * 7) wraps: for example, i = 40 gives 280, which is stored as 24.
            APP_TransmitDef image = new APP_TransmitDef().Deserialize(Enumerable.Range(0, 748).Select(i => (byte)(i * 7)).ToArray());
            byte[] bytes = image.Serialize();

            // export_m writes ByteToHexStr; import_m reads it back two characters a byte
            string text = Util.ByteToHexStr(bytes, bytes.Length);
            byte[] read = Util.SplitByLen(text, 2).Select(s => Util.StrToHexByte(s)[0]).ToArray();

            // At two hex characters per byte, 748 bytes give 1496 characters.
            Assert.Equal(748 * 2, text.Length);
            Assert.Equal(bytes, image.Deserialize(read).Serialize());

            // import_m shows the image; a priority channel past a two-channel list shows 不设置
            Form1 form = Ui.Make(() => new Form1());
            Form1.app_TransmitDef_Union.App_transmit = image.Deserialize(read);
            Form1.app_TransmitDef_Union.App_transmit.appInfoTypeDef.DeviceModel[6] = (byte)'2';
            Form1.app_TransmitDef_Union.App_transmit.appConfTypeDef.Priority_Channel = 3;
            Ui.Run(() => form.give_val_2_ui_set_info());
            Assert.Equal("不设置", Ui.Text(form, "cmb_priority_Channel"));
            Assert.True(Ui.Run(() => Ui.Get<GroupBox>(form, "gb_rs_485_3").Enabled));
        }
    }
}
