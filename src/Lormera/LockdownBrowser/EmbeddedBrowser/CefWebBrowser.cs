/*
 * Hosts a Chromium browser inside a WinForms control and reacts to plain-string messages posted
 * from page script. "close" raises the CloseBrowser event. "print" fetches the main frame's source
 * through a StringVisitorPrintHandler and waits for it to report a file name. That file is then
 * shown in an IEPrint dialog while the desktop window monitor is paused. Ten seconds after the
 * dialog closes, a thread-pool work item deletes the file. Dispose, Print and PrintHtmlDoc each
 * repost themselves to the UI thread when called from another thread.
 */
using System;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using Lormera.LockdownBrowser.Handlers;
using Lormera.LockdownBrowser.Security;
using Lormera.LockdownBrowser.Dialogs;
using CefSharp;
using CefSharp.WinForms;

namespace Lormera.LockdownBrowser.EmbeddedBrowser
{
    public sealed class CefWebBrowser : Control
    {
        /// <summary>
        /// May be null; every use goes through ?. so printing still works without it.
        /// </summary>
        private readonly DeskTopSecurity _dtSecurity;
        private readonly ChromiumWebBrowser _browser;
        public event EventHandler CloseBrowser;

        public CefWebBrowser(DeskTopSecurity dtSecurity)
        {
            _dtSecurity = dtSecurity;

            // The browser starts on about:blank, and the real page only arrives when Load is
            // called.
            _browser = new ChromiumWebBrowser("about:blank")
            {
                Dock = DockStyle.Fill,
                RenderProcessMessageHandler = new RenderProcessMessageHandler(),
                LoadHandler = new LoadHandler(),
                LifeSpanHandler = new LifeSpanHandler(),
                MenuHandler = new ContextMenuHandler()
            };
            // Page script raises this event; Print and PrintHtmlDoc do their own thread
            // marshalling, so the handler itself does no UI work.
            _browser.JavascriptMessageReceived += Browser_JavascriptMessageReceived;

            Controls.Add(_browser);

            SetStyle(ControlStyles.ContainerControl
                | ControlStyles.Opaque
                | ControlStyles.ResizeRedraw
                | ControlStyles.FixedWidth
                | ControlStyles.FixedHeight
                | ControlStyles.StandardClick
                | ControlStyles.UserMouse
                | ControlStyles.SupportsTransparentBackColor
                | ControlStyles.StandardDoubleClick
                | ControlStyles.CacheText
                | ControlStyles.EnableNotifyMessage
                | ControlStyles.DoubleBuffer
                | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.UseTextForAccessibility, false);

            // Only the child browser paints, filling the control, so the host takes painting and
            // selection on itself and leaves off opaque, transparent and buffered styles.
            SetStyle(ControlStyles.UserPaint
                    | ControlStyles.Selectable
                    | ControlStyles.AllPaintingInWmPaint, true);
            Dock = DockStyle.Fill;
        }

        // Methods
        public void Load(string startUrl)
        {
            _browser.LoadUrl(startUrl);
        }

        public void Reload()
        {
            _browser.Reload();
        }

        public void SetFocus()
        {
            _browser.Focus();
        }

        public void ShowDevTools()
        {
            var windowInfo = new WindowInfo();
            windowInfo.SetAsPopup(this.Handle, "DevTools");
            _browser.ShowDevTools(windowInfo);
        }

        protected override void Dispose(bool disposing)
        {
            // A call from another thread is reposted to the UI thread and returns, so base.Dispose
            // runs only once, on the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<bool>(Dispose), disposing);
                return;
            }

            try
            {
                // The host is null if Chromium has not created the browser yet. Any failure is
                // logged so base.Dispose still runs.
                _browser.GetBrowserHost()?.CloseBrowser(true);
                _browser.Dispose();
            }
            catch(Exception ex)
            {
                ExceptionHandler.LogError(ex.Message);
            }

            base.Dispose(disposing);
        }

        //Event handlers
        private void Browser_JavascriptMessageReceived(object sender, JavascriptMessageReceivedEventArgs e)
        {
            // The message is a simple string
            var message = e.Message.ToString();
            // Any other message string is ignored.
            switch (message)
            {
                case "close":
                    RaiseCloseBrowser();
                    break;
                case "print":
                    Print();
                    break;
            }
        }

        private void Print()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(Print));
                return;
            }

            // Each print uses a new handler whose FileCreated event passes the file name on to
            // PrintHtmlDoc.
            var handler = new StringVisitorPrintHandler();
            handler.FileCreated += PrintHtmlDoc;
            _browser.GetMainFrame().GetSource(handler);
        }

        private void PrintHtmlDoc(object sender, string fileName)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<string>(PrintHtmlDoc),sender, fileName);
                return;
            }

            try
            {
                // The monitor is paused while the dialog is open. The finally block turns it back
                // on even if the dialog throws.
                _dtSecurity?.EnableWindowMonitor(false);

                using var ie = new IEPrint(fileName);
                ie.ShowDialog(this);
            }
            finally
            {
                _dtSecurity?.EnableWindowMonitor(true);
                // Deletion runs on the thread pool so its ten-second wait does not block the UI.
                ThreadPool.QueueUserWorkItem(DeletePrintFileAsync, fileName);
            }
        }

        private void DeletePrintFileAsync(object stateInfo)
        {
            var fileName = (string)stateInfo;
            // After the wait, a failed delete is logged rather than rethrown, so the thread-pool
            // item never faults.
            Thread.Sleep(10000);
            try
            {
                File.Delete(fileName);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogError(ex.Message);
            }
        }

        private void RaiseCloseBrowser()
        {
            // With no subscribers this does nothing.
            CloseBrowser?.Invoke(this, EventArgs.Empty);
        }
    }
}
