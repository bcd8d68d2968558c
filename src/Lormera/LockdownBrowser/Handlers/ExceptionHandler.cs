/*
 * Sends uncaught exceptions from the UI thread and from other threads down one path: each handler
 * builds a message with the resource title, passes it to LogError, then raises
 * OnUncaughtException. LogError writes to the Application event log and, once Initialize has set a
 * folder, appends a timestamped line to a file there. Initialize must run before exceptions occur,
 * since it sets the file and hooks both events. UI-thread errors also show a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Lormera.LockdownBrowser.Properties;

namespace Lormera.LockdownBrowser.Handlers
{
    public static class ExceptionHandler
    {
        private static string logFile;

        ///<summary>
        ///Provides an event handler that is called when there is an uncaught exception and the application closed.
        ///</summary>
        public static event UncaughtExceptionHandler OnUncaughtException;

        public delegate void UncaughtExceptionHandler();

        public static void Initialize(string logPath)
        {
            logFile = Path.Combine(logPath, @"LORMERASecureTestingBrowserError.log");
            // CatchException routes Windows Forms UI-thread exceptions to
            // Application.ThreadException rather than to the domain-wide handler.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += UIThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
        }

        private static void UIThreadException(object sender, ThreadExceptionEventArgs t)
        {
            try
            {
                Exception ex = t.Exception;
                String errorMsg = String.Format("{2}: An application error occurred in the UI thread.\n\n{0}\n\nStack Trace:\n{1}", ex.Message, ex.StackTrace, Resources.Title);

                LogError(errorMsg);

                MessageBox.Show(errorMsg, Resources.Title + @" Form Error. Please contact LORMERA technical support",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // In finally so subscribers are notified even when logging or the message box
                // throws.
                RaiseUncaughtException();
            }
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                var ex = (Exception)e.ExceptionObject;
                var errorMsg = string.Format("{2}: An application error occurred in a non-UI thread.\n\n{0}\n\nStack Trace:\n{1}", ex.Message, ex.StackTrace, Resources.Title);

                LogError(errorMsg);
            }
            finally
            {
                // Same as the UI path, but with no message box.
                RaiseUncaughtException();
            }
        }

        ///<summary>
        ///Logs the specified error message to both the event viewer and the log file.
        ///</summary>
        public static void LogError(String errorMsg)
        {

            EventLog.WriteEntry("Application", errorMsg, EventLogEntryType.Error);

            // Before Initialize, logFile is null; the error has already reached the event log, and
            // a second entry records that no file was available.
            if (string.IsNullOrEmpty(logFile))
            {
                EventLog.WriteEntry("Application", @"No logfile specified", EventLogEntryType.Error);
                return;
            }
            // The true argument appends, creating the file if it is absent, so entries build up
            // across runs.
            using (StreamWriter w = new StreamWriter(logFile, true))
            {
                // HH is the 24-hour clock, so 14:05 and 02:05 read apart.
                w.WriteLine($"{DateTime.Now:MM/dd/yy HH:mm:ss} {errorMsg}");
            }
        }

        ///<summary>
        ///Raises the <see cref="OnUncaughtException"/> event, if a method is tied to it.
        ///</summary>
        private static void RaiseUncaughtException()
        {
            if (OnUncaughtException != null)
                OnUncaughtException();
        }
    }
}
