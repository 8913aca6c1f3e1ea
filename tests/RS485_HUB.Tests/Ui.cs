using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RS485_HUB.Tests
{
    /// <summary>
    /// One UI thread for the whole run; forms are made and driven on it, as the program does.
    /// </summary>
    public static class Ui
    {
        static Control marshal;

        // Started on first use, not in a type initializer: the UI thread itself reads this class.
        static Control Marshal()
        {
            lock (typeof(Ui))
            {
                if (marshal == null)
                {
                    Control made = null;
                    ManualResetEvent ready = new ManualResetEvent(false);
                    Thread thread = new Thread(() =>
                    {
                        made = new Control();
                        IntPtr handle = made.Handle;
                        ready.Set();
                        Application.Run();
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.IsBackground = true;
                    thread.Start();
                    ready.WaitOne();
                    marshal = made;
                }
                return marshal;
            }
        }

        public static T Run<T>(Func<T> func) => (T)Marshal().Invoke(func);

        public static void Run(Action action) => Marshal().Invoke(action);

        public static void Post(Action action) => Marshal().BeginInvoke(action);

        /// <summary>A form made on the UI thread with its handle, not shown.</summary>
        public static T Make<T>(Func<T> make) where T : Form => Run(() => { T form = make(); IntPtr h = form.Handle; return form; });

        public static T Get<T>(object target, string name) =>
            Run(() => (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target));

        /// <summary>Calls a click handler on the UI thread.</summary>
        public static void Click(object target, string handler) =>
            Run(() => Call(target, handler));

        public static object Call(object target, string handler) =>
            target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(target, new object[] { target, EventArgs.Empty });

        public static string Text(object target, string control) => Run(() => Get<Control>(target, control).Text);

        public static void SetText(object target, string control, string text) => Run(() => Get<Control>(target, control).Text = text);

        /// <summary>Waits until the label's text starts with what is expected, then returns it.</summary>
        public static string WaitText(object target, string control, string expected, int ms = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            string text;
            while (!(text = Text(target, control)).StartsWith(expected) && watch.ElapsedMilliseconds < ms)
                Thread.Sleep(20);
            return text;
        }

        /// <summary>Waits for a visible form that matches (a dialog or a message box).</summary>
        public static Form WaitForm(Func<Form, bool> match, int ms = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms)
            {
                Form found = Run(() => { foreach (Form f in Application.OpenForms) if (match(f) && f.Visible) return f; return null; });
                if (found != null)
                    return found;
                Thread.Sleep(20);
            }
            return null;
        }
    }

    /// <summary>
    /// The hub stand-in (stubs/hub_device.py) on a pseudo-terminal of its own.
    /// </summary>
    public sealed class HubStandIn : IDisposable
    {
        readonly Process process;
        public readonly string Path;
        public readonly string FirmwareOut;

        public HubStandIn()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(System.IO.Path.Combine(dir, "stubs", "hub_device.py")))
                dir = System.IO.Path.GetDirectoryName(dir.TrimEnd('/'));
            string name = "ttyHUB" + Guid.NewGuid().ToString("N").Substring(0, 8);
            FirmwareOut = System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + ".fw");
            ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + System.IO.Path.Combine(dir, "stubs", "hub_device.py") + "\" " + System.IO.Path.Combine(System.IO.Path.GetTempPath(), name) + " " + FirmwareOut);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            Path = process.StandardOutput.ReadLine();
        }

        /// <summary>Stops the stand-in answering, as a hub that is switched off.</summary>
        public void Pause() => Process.Start("kill", "-STOP " + process.Id).WaitForExit();

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            File.Delete(Path);
            File.Delete(FirmwareOut);
        }
    }
}

namespace RS485_HUB.Tests
{
    /// <summary>
    /// A new main window and a hub stand-in; connected through 连接设备 unless asked not to.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public readonly Form1 Form;
        public readonly HubStandIn Hub = new HubStandIn();

        public Session(bool connect = true)
        {
            UtilParam.CONSTATUS = 0;
            UtilParam.READSTATUS = 0;
            UtilParam.working = 0;
            Form = Ui.Make(() => new Form1());
            if (connect)
            {
                Ui.SetText(Form, "cm_serialport", Hub.Path);
                Act("btn_con_Click", "连接已打开");
            }
        }

        /// <summary>Clicks a button and waits for the status line to start with the text.</summary>
        public void Act(string handler, string status, int ms = 10000)
        {
            Ui.Click(Form, handler);
            Stopwatch watch = Stopwatch.StartNew();
            while (UtilParam.working != 0 && watch.ElapsedMilliseconds < ms)
                Thread.Sleep(10);
            Assert.Equal(status, Ui.WaitText(Form, "lb_status", status, ms));
            Thread.Sleep(50);
        }

        public string Text(string control) => Ui.Text(Form, control);

        public void Dispose()
        {
            if (UtilParam.CONSTATUS == 1)
                Ui.Run(() => Form.close_serial());
            UtilParam.CONSTATUS = 0;
            Hub.Dispose();
        }
    }
}
