/*
 * Exercises Form1's device operations end to end. Each test opens a Session, fires Form1 button
 * handlers by name through s.Act, then checks control text through s.Text along with the static
 * state in UtilParam and Form1.app_TransmitDef_Union. Values that have no control on the main form
 * are written straight into that shared image, and a save followed by a read proves they reached
 * the hub and came back.
 */
using System.Windows.Forms;
using Xunit;

namespace RS485_HUB.Tests
{
    /// <summary>
    /// The jobs that talk to the hub, through Form1's buttons, against the stand-in.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Reads a check box state for the assertions; like every control access in these tests, it
        /// goes through Ui.Run.
        /// </summary>
        static bool Checked(Session s, string box) => Ui.Run(() => Ui.Get<CheckBox>(s.Form, box).Checked);

        [Fact]
        public void Connect_then_disconnect()
        {
            using (Session s = new Session())
            {
                // A default Session starts connected, so the button offers 关闭; one click must flip
                // both CONSTATUS and the caption.
                Assert.Equal(1, UtilParam.CONSTATUS);
                Assert.Equal("关闭", s.Text("btn_con"));

                s.Act("btn_con_Click", "");

                Assert.Equal(0, UtilParam.CONSTATUS);
                Assert.Equal("打开", s.Text("btn_con"));
            }
        }

        [Fact]
        public void Read_shows_the_hub_image()
        {
            using (Session s = new Session())
            {
                s.Act("btn_read_info_Click", "读取信息完成");

                // Only a successful read sets READSTATUS, and afterwards all five channels show
                // the same defaults, with the fifth group enabled.
                Assert.Equal(1, UtilParam.READSTATUS);
                Assert.Equal("ZALDETEC-RS485-4HUB  ", s.Text("lb_deviceModel"));
                Assert.Equal("V1.02", s.Text("lb_boot_version"));
                Assert.Equal("V1.30(20240618)", s.Text("lb_soft_version"));
                Assert.Equal("0032001F66A08956", s.Text("lb_serinum"));
                for (int n = 1; n <= 5; n++)
                {
                    Assert.Equal("115200", s.Text("cmb_baud_rs485_" + n));
                    Assert.Equal("8", s.Text("cmb_databit_rs485_" + n));
                    Assert.Equal("1", s.Text("cmb_stopbit_rs485_" + n));
                    Assert.Equal("NONE", s.Text("cmb_parity_rs485_" + n));
                    Assert.Equal("10", s.Text("txt_timeout_rs485_" + n));
                    Assert.Equal("1000", s.Text("txt_outtime_rs485_" + n));
                }
                Assert.True(Ui.Run(() => Ui.Get<GroupBox>(s.Form, "gb_rs_485_5").Enabled));
                Assert.True(Ui.Run(() => Ui.Get<RadioButton>(s.Form, "rb_runmodel_3").Checked));

                // a two-channel hub that holds CH5 as its priority channel still reads, showing 不设置
                Form1.app_TransmitDef_Union.App_transmit.appInfoTypeDef.DeviceModel[6] = (byte)'2';
                Ui.Run(() => Ui.Get<ComboBox>(s.Form, "cmb_priority_Channel").SelectedIndex = 4);
                s.Act("btn_save_Click", "保存信息成功!");
                s.Act("btn_read_info_Click", "读取信息完成");
                Assert.Equal("不设置", s.Text("cmb_priority_Channel"));
                Assert.False(Ui.Run(() => Ui.Get<GroupBox>(s.Form, "gb_rs_485_5").Enabled));
            }
        }

        [Fact]
        public void Save_reaches_the_hub_and_comes_back_with_the_next_read()
        {
            using (Session s = new Session())
            {
                s.Act("btn_read_info_Click", "读取信息完成");
                // All edits happen in one Ui.Run call before saving. The indexes map to the text
                // checked below: parity 2 is EVEN, stop bits 2 is "2", priority 2 is CH3 and
                // address length 1 is "2".
                Ui.Run(() =>
                {
                    Ui.Get<ComboBox>(s.Form, "cmb_baud_rs485_2").Text = "9600";
                    Ui.Get<ComboBox>(s.Form, "cmb_parity_rs485_3").SelectedIndex = 2;
                    Ui.Get<TextBox>(s.Form, "txt_timeout_rs485_4").Text = "20";
                    Ui.Get<ComboBox>(s.Form, "cmb_stopbit_rs485_5").SelectedIndex = 2;
                    Ui.Get<CheckBox>(s.Form, "cb_rs485_5_addr_filter_switch").Checked = true;
                    Ui.Get<ComboBox>(s.Form, "cmb_priority_Channel").SelectedIndex = 2;
                    Ui.Get<TextBox>(s.Form, "txt_Addr_Offset").Text = "5";
                    Ui.Get<RadioButton>(s.Form, "rb_runmodel_4").Checked = true;
                    Ui.Get<ComboBox>(s.Form, "cmb_addr_length").SelectedIndex = 1;
                });
                // as the 配置 dialogs leave them
                Form1.app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.AddrMask[2] = 0xFF00;
                Form1.app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.WhiteList[31] = 77;

                s.Act("btn_save_Click", "保存信息成功!");
                s.Act("btn_read_info_Click", "读取信息完成");

                Assert.Equal("9600", s.Text("cmb_baud_rs485_2"));
                Assert.Equal("EVEN", s.Text("cmb_parity_rs485_3"));
                Assert.Equal("20", s.Text("txt_timeout_rs485_4"));
                Assert.Equal("2", s.Text("cmb_stopbit_rs485_5"));
                Assert.True(Checked(s, "cb_rs485_5_addr_filter_switch"));
                // The same channel's white-list switch must stay off, so turning one switch on
                // leaves its neighbour alone.
                Assert.False(Checked(s, "cb_rs485_5_white_list_switch"));
                Assert.Equal("CH3", s.Text("cmb_priority_Channel"));
                Assert.Equal("5", s.Text("txt_Addr_Offset"));
                Assert.True(Ui.Run(() => Ui.Get<RadioButton>(s.Form, "rb_runmodel_4").Checked));
                Assert.Equal("2", s.Text("cmb_addr_length"));
                Assert.Equal(0xFF00, Form1.app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart3_Conf.AddrMask[2]);
                Assert.Equal(77, Form1.app_TransmitDef_Union.App_transmit.appConfTypeDef.Usart5_Conf.WhiteList[31]);
            }
        }

        [Fact]
        public void Restart()
        {
            using (Session s = new Session())
            {
                s.Act("btn_reset_Click", "重启成功");
            }
        }

        [Fact]
        public void Factory_reset_brings_back_the_defaults()
        {
            using (Session s = new Session())
            {
                s.Act("btn_read_info_Click", "读取信息完成");
                // 4800 is saved first so the factory reset has a non-default value to undo.
                Ui.SetText(s.Form, "cmb_baud_rs485_4", "4800");
                s.Act("btn_save_Click", "保存信息成功!");

                s.Act("btn_factory_Click", "恢复出厂成功");
                s.Act("btn_read_info_Click", "读取信息完成");

                Assert.Equal("115200", s.Text("cmb_baud_rs485_4"));
            }
        }

        [Fact]
        public void Configuration_mode()
        {
            using (Session s = new Session())
            {
                s.Act("btn_join_set_Click", "进入配置模式成功.");
            }
        }

        [Fact]
        public void Actions_without_a_connection_are_refused()
        {
            using (Session s = new Session(connect: false))
            {
                // With no connection, each action is refused with its own text; save asks for a
                // read first because none has happened, and restart and factory reset share one
                // message.
                s.Act("btn_read_info_Click", "读取信息失败，连接未打开");
                s.Act("btn_save_Click", "保存失败，请先进行读取操作！");
                s.Act("btn_reset_Click", "连接未打开,重启失败!");
                s.Act("btn_factory_Click", "连接未打开,重启失败!");
                s.Act("btn_join_set_Click", "连接未打开");
                s.Act("toolsm_upg_Click", "打开升级失败，连接未打开！");
                // An empty port name is refused and leaves CONSTATUS at 0.
                Ui.SetText(s.Form, "cm_serialport", "");
                s.Act("btn_con_Click", "串口不能为空值");
                Assert.Equal(0, UtilParam.CONSTATUS);

                // an empty baud rate is refused, and the next connect is not locked out
                Ui.SetText(s.Form, "cm_serialport", s.Hub.Path);
                Ui.SetText(s.Form, "com_baudrate_show", "");
                s.Act("btn_con_Click", "波特率不能为空值");
                Ui.SetText(s.Form, "com_baudrate_show", "115200");
                s.Act("btn_con_Click", "连接已打开");
            }
        }

        [Fact]
        public void Save_with_an_empty_field_is_refused()
        {
            using (Session s = new Session())
            {
                s.Act("btn_read_info_Click", "读取信息完成");
                // Clearing one channel's timeout must stop the save with a message naming channel
                // 3, and working must be back at 0 afterwards.
                Ui.SetText(s.Form, "txt_timeout_rs485_3", "");

                s.Act("btn_save_Click", "串口3超时时间不能为空!");

                Assert.Equal(0, UtilParam.working);
            }
        }

        [Fact]
        public void A_hub_that_does_not_answer_times_out()
        {
            using (Session s = new Session())
            {
                s.Act("btn_read_info_Click", "读取信息完成");
                // The first read succeeds, so the failures that follow come from the missing
                // replies and not from the check that a read happened first.
                s.Hub.Pause();

                s.Act("btn_read_info_Click", "读取信息失败，处理超时！");
                s.Act("btn_save_Click", "保存信息失败，处理超时，请检查!");
                s.Act("btn_reset_Click", "重启失败，接收超时！");
                s.Act("btn_factory_Click", "接收超时，恢复出厂失败!");
                s.Act("btn_join_set_Click", "进入配置模式失败,返回超时！");
            }
        }
    }
}
