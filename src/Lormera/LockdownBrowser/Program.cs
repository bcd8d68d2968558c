using System;
using System.IO;
using System.Windows.Forms;
using Lormera.LockdownBrowser.Handlers;

namespace Lormera.LockdownBrowser
{
    static class Program
    {
        /// <summary>
        /// args[0] is the start URL; without it the browser stays on about:blank.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Before any window, as SetUnhandledExceptionMode requires.
            ExceptionHandler.Initialize(Path.GetTempPath());
            Settings.Load();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(args.Length > 0 ? args[0] : "about:blank"));
        }
    }
}
