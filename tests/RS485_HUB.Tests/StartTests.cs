/*
 * Checks what the main window does at start with the saved link settings file. A full file fills
 * the serial-link boxes. A missing file is created and the defaults are kept. A file lacking keys
 * keeps the defaults and reports an error. Each test writes or deletes the shared file before
 * making a Form1, and a last test checks the port refresh.
 */
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RS485_HUB.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_applies_the_saved_link_settings()
        {
            string[] ports = SerialPort.GetPortNames();
            // On a machine with no serial port, a path is used instead, so the test still checks
            // that the saved name is shown.
            string port = ports.Length > 0 ? ports[0] : "/tmp/ttyHUB0";
            File.WriteAllText(UtilParam.Local_Connection_Information_File,
                "cm_serialport:" + port + "\ncom_baudrate_show:9600\ncomDataBits:8\ncomParityBits:EVEN\ncomStopBits:2\nupg_file_url:/tmp/fw.bin\n");

            Form1 form = Ui.Make(() => new Form1());

            Assert.Equal(UtilParam.title_info + UtilParam.ver, Ui.Run(() => form.Text));
            Assert.Equal(port, Ui.Text(form, "cm_serialport"));
            Assert.Equal("9600", Ui.Text(form, "com_baudrate_show"));
            Assert.Equal("EVEN", Ui.Text(form, "comParityBits"));
            Assert.Equal("2", Ui.Text(form, "comStopBits"));
            Assert.Equal("/tmp/fw.bin", UtilParam.upg_file_url);
            // The port 3 baud box is not among the saved keys, so it keeps 115200.
            Assert.Equal("115200", Ui.Text(form, "cmb_baud_rs485_3"));
        }

        [Fact]
        public void Start_without_settings_creates_the_file_and_keeps_the_defaults()
        {
            File.Delete(UtilParam.Local_Connection_Information_File);

            Form1 form = Ui.Make(() => new Form1());

            Assert.True(File.Exists(UtilParam.Local_Connection_Information_File));
            Assert.Equal("115200", Ui.Text(form, "com_baudrate_show"));
            Assert.Equal("NONE", Ui.Text(form, "comParityBits"));
            Assert.Equal("", Ui.Text(form, "lb_status"));
        }

        [Fact]
        public void Start_with_a_settings_file_missing_a_key_says_so()
        {
            // This file has only two of the six keys, and its 9600 must not be applied, as the
            // baud assert below shows.
            File.WriteAllText(UtilParam.Local_Connection_Information_File, "cm_serialport:/tmp/ttyHUB0\ncom_baudrate_show:9600\n");

            Form1 form = Ui.Make(() => new Form1());

            Assert.Equal("读取配置文件出错，请检查！", Ui.Text(form, "lb_status"));
            Assert.Equal("115200", Ui.Text(form, "com_baudrate_show"));
        }

        [Fact]
        public void Refresh_lists_the_serial_ports()
        {
            Form1 form = Ui.Make(() => new Form1());

            Ui.Click(form, "pictureBox_reflash_Click");

            ComboBox box = Ui.Get<ComboBox>(form, "cm_serialport");
            Assert.Equal(SerialPort.GetPortNames(), Ui.Run(() => box.Items.Cast<string>().ToArray()));
            Assert.Equal("刷新串口完成", Ui.Text(form, "lb_status"));
        }
    }
}
