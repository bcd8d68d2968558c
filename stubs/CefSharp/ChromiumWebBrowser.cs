// Stand-in for CefSharp.WinForms.ChromiumWebBrowser: it reads the document (file:, http:, https:)
// and shows its source read-only instead of rendering it. What page script would do is a public
// method here: PostMessage for CefSharp.PostMessage, OpenPopup for window.open.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser, IBrowser, IBrowserHost
    {
        private readonly TextBox _text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
        private readonly Frame _frame = new Frame();
        private int _loadCount;
        private bool _closed;

        public ChromiumWebBrowser(string address)
        {
            Address = address;
            _text.ContextMenuStrip = new ContextMenuStrip();
            _text.ContextMenuStrip.Opening += ContextMenu_Opening;
            Controls.Add(_text);
        }

        public string Address { get; private set; }
        public IRenderProcessMessageHandler RenderProcessMessageHandler { get; set; }
        public ILoadHandler LoadHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public event EventHandler<JavascriptMessageReceivedEventArgs> JavascriptMessageReceived;

        public void LoadUrl(string url)
        {
            Address = url;
            var load = Interlocked.Increment(ref _loadCount);
            ThreadPool.QueueUserWorkItem(_ => Fetch(url, load));
        }

        public void Reload()
        {
            LoadUrl(Address);
        }

        public IFrame GetMainFrame()
        {
            return _frame;
        }

        public IBrowserHost GetBrowserHost()
        {
            return this;
        }

        public void CloseBrowser(bool forceClose)
        {
            // This only marks the browser closed and cancels any pending load, unlike CefSharp,
            // which asks Chromium to close the browser and its window.
            _closed = true;
            Interlocked.Increment(ref _loadCount);
        }

        public void ShowDevTools(WindowInfo windowInfo)
        {
            // This opens a form showing the page source instead of Chromium's developer tools.
            var devTools = new Form { Text = windowInfo.WindowName };
            devTools.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = _frame.Source });
            devTools.Show();
        }

        /// <summary>What page script's CefSharp.PostMessage does: raised off the UI thread.</summary>
        public void PostMessage(object message)
        {
            ThreadPool.QueueUserWorkItem(_ => JavascriptMessageReceived?.Invoke(this, new JavascriptMessageReceivedEventArgs(message)));
        }

        /// <summary>What page script's window.open does. The stand-in opens no popup window of its
        /// own, whatever the handler answers.</summary>
        public void OpenPopup(string url)
        {
            LifeSpanHandler?.OnBeforePopup(this, this, _frame, url, out _);
        }

        private void Fetch(string url, int load)
        {
            string source = null;
            var error = CefErrorCode.None;
            try
            {
                source = Read(new Uri(url));
            }
            catch (WebException e)
            {
                // In Chromium these codes come from the network stack; here they are worked out
                // from the WebException and from whether any network is up. For example, an
                // unknown host with the network up gives NameNotResolved.
                error = !NetworkInterface.GetIsNetworkAvailable() ? CefErrorCode.InternetDisconnected
                    : e.Status == WebExceptionStatus.NameResolutionFailure ? CefErrorCode.NameNotResolved
                    : e.Status == WebExceptionStatus.Timeout ? CefErrorCode.TimedOut
                    : e.Status == WebExceptionStatus.RequestCanceled ? CefErrorCode.Aborted
                    : CefErrorCode.Failed;
            }
            catch (Exception)
            {
                error = CefErrorCode.Failed;
            }

            // A newer load, or closing the browser, cancels this one.
            if (load != _loadCount || _closed)
                error = CefErrorCode.Aborted;

            if (error != CefErrorCode.None)
            {
                LoadHandler?.OnLoadError(this, new LoadErrorEventArgs(error));
                return;
            }

            _frame.Load(source);
            if (IsHandleCreated)
                BeginInvoke(new Action(() => _text.Text = source));
            RenderProcessMessageHandler?.OnContextCreated(this, this, _frame);
            LoadHandler?.OnFrameLoadEnd(this, new FrameLoadEndEventArgs());
        }

        private static string Read(Uri uri)
        {
            if (uri.Scheme == "about")
                return "";
            if (uri.IsFile)
                return File.ReadAllText(uri.LocalPath);
            using (var client = new WebClient())
                return client.DownloadString(uri);
        }

        private void ContextMenu_Opening(object sender, CancelEventArgs e)
        {
            var model = new MenuModel();
            model.Items.Add("Reload", Reload);
            MenuHandler?.OnBeforeContextMenu(this, this, _frame, model);

            var menu = (ContextMenuStrip)sender;
            menu.Items.Clear();
            foreach (var item in model.Items)
                menu.Items.Add(item.Key, null, (s, a) => item.Value());
            e.Cancel = model.Count == 0;
        }
    }
}
