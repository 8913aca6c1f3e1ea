/*
 * Starts the application: it enables visual styles, then runs Form1 as the main window until it
 * closes.
 */
using System;
using System.Windows.Forms;

namespace RS485_HUB
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Form1());
        }
    }
}
