/*
 * Opens the upgrade and about dialogs from the main window's menu handlers and checks their labels
 * and the shared UtilParam state. One upgrade test sends a random file and checks that the hub
 * received it byte for byte. The other pauses the hub so that the first frame goes unanswered.
 * Closing the upgrade dialog must reset upg_status and reopen the link.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace RS485_HUB.Tests
{
    /// <summary>
    /// 固件升级 and 版本信息, opened from the main window's menu.
    /// </summary>
    public class UpgradeTests
    {
        [Fact]
        public void Upgrade_delivers_the_file_and_closing_reopens_the_link()
        {
            using (Session s = new Session())
            {
                string file = Path.GetTempFileName();
                byte[] firmware = new byte[1300];
                // A fixed seed makes the firmware bytes the same on every run.
                new Random(5).NextBytes(firmware);
                File.WriteAllBytes(file, firmware);

                Ui.Post(() => Ui.Call(s.Form, "toolsm_upg_Click"));
                Form dialog = Ui.WaitForm(f => f is Upg_frm);
                // upg_status is 1 while the dialog is open and must fall back to 0 once it closes.
                Assert.Equal(1, UtilParam.upg_status);

                // A path that does not exist must be refused before anything is sent.
                Ui.SetText(dialog, "txt_upg_file", file + ".missing");
                Ui.Click(dialog, "btn_upg_Click");
                Assert.Equal("升级失败，固件文件不存在!", Ui.Text(dialog, "lb_upg_status"));

                Ui.SetText(dialog, "txt_upg_file", file);
                Ui.Click(dialog, "btn_upg_Click");
                Assert.Equal("升级成功!", Ui.WaitText(dialog, "lb_upg_status", "升级成功!"));
                Assert.Equal(firmware, File.ReadAllBytes(s.Hub.FirmwareOut));
                Assert.Equal(100, Ui.Run(() => Ui.Get<ProgressBar>(dialog, "pb_upg").Value));
                // After a success, the chosen file is remembered as the upgrade path.
                Assert.Equal(file, UtilParam.upg_file_url);

                Ui.Run(() => dialog.Close());

                Assert.Equal(0, UtilParam.upg_status);
                Assert.Equal(1, UtilParam.CONSTATUS);
                // Reading device info must work again, which shows the link is usable after the
                // upgrade.
                s.Act("btn_read_info_Click", "读取信息完成");
                File.Delete(file);
            }
        }

        [Fact]
        public void Upgrade_names_the_frame_the_hub_did_not_answer()
        {
            using (Session s = new Session())
            {
                string file = Path.GetTempFileName();
                File.WriteAllBytes(file, new byte[600]);
                Ui.Post(() => Ui.Call(s.Form, "toolsm_upg_Click"));
                Form dialog = Ui.WaitForm(f => f is Upg_frm);
                // Pausing the hub before the upgrade starts leaves the first frame without a
                // reply, which the message names as 第1包.
                s.Hub.Pause();

                Ui.SetText(dialog, "txt_upg_file", file);
                Ui.Click(dialog, "btn_upg_Click");

                Assert.Equal("升级失败，第1包无应答或应答错误!", Ui.WaitText(dialog, "lb_upg_status", "升级失败"));
                Ui.Run(() => dialog.Close());
                File.Delete(file);
            }
        }

        [Fact]
        public void About_shows_the_version()
        {
            Form1 form = Ui.Make(() => new Form1());
            Ui.Post(() => Ui.Call(form, "tsm_version_Click"));
            Form about = Ui.WaitForm(f => f is About_frm);

            Assert.Equal(UtilParam.title_info + UtilParam.ver, Ui.Text(about, "lb_version"));
            Ui.Click(about, "btn_ok_Click");
            Assert.Equal(DialogResult.OK, Ui.Run(() => about.DialogResult));
        }
    }
}
