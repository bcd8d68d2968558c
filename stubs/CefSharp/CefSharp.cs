// Stand-in for CefSharp (the Chromium Embedded Framework for .NET): only the types and members that
// Lormera calls or implements. There is no script engine and no rendering: see ChromiumWebBrowser.cs.
using System;
using System.Collections.Generic;
using System.Threading;

namespace CefSharp
{
    public interface IWebBrowser
    {
        void LoadUrl(string url);
    }

    public interface IBrowser
    {
    }

    public interface IBrowserHost
    {
        void CloseBrowser(bool forceClose);
    }

    public interface IFrame
    {
        bool IsMain { get; }
        void ExecuteJavaScriptAsync(string code);
        void GetSource(IStringVisitor visitor);
    }

    public interface IDomNode
    {
    }

    public interface IStringVisitor
    {
        void Visit(string str);
    }

    public interface IMenuModel
    {
        int Count { get; }
        bool Clear();
    }

    public interface IRenderProcessMessageHandler
    {
        void OnContextCreated(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
        void OnFocusedNodeChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IDomNode node);
        void OnContextReleased(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
        void OnUncaughtException(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, JavascriptException exception);
    }

    public interface ILoadHandler
    {
        void OnLoadError(IWebBrowser chromiumWebBrowser, LoadErrorEventArgs loadErrorArgs);
        void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs);
        void OnFrameLoadStart(IWebBrowser chromiumWebBrowser, FrameLoadStartEventArgs frameLoadStartArgs);
        void OnLoadingStateChange(IWebBrowser chromiumWebBrowser, LoadingStateChangedEventArgs loadingStateChangedArgs);
    }

    public interface ILifeSpanHandler
    {
        /// <summary>Returns true to cancel the popup window.</summary>
        bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, out IWebBrowser newBrowser);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IMenuModel model);
    }

    /// <summary>
    /// Only a few of CefSharp's error codes are here, with the same numbers; any other code from a
    /// real load has no name in this stub.
    /// </summary>
    public enum CefErrorCode
    {
        None = 0,
        Failed = -2,
        Aborted = -3,
        TimedOut = -7,
        NameNotResolved = -105,
        InternetDisconnected = -106,
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(CefErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }

        public CefErrorCode ErrorCode { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
    }

    public class JavascriptException
    {
    }

    public class JavascriptMessageReceivedEventArgs : EventArgs
    {
        public JavascriptMessageReceivedEventArgs(object message)
        {
            Message = message;
        }

        public object Message { get; }
    }

    public class WindowInfo
    {
        public string WindowName { get; private set; }

        /// <summary>
        /// The parent handle is ignored here, unlike CefSharp, which uses it to make the window a
        /// popup of that parent.
        /// </summary>
        public void SetAsPopup(IntPtr parentHandle, string windowName)
        {
            WindowName = windowName;
        }
    }

    /// <summary>The context menu as labels and the command each runs.</summary>
    public class MenuModel : IMenuModel
    {
        public Dictionary<string, Action> Items { get; } = new Dictionary<string, Action>();

        public int Count => Items.Count;

        public bool Clear()
        {
            Items.Clear();
            return true;
        }
    }

    /// <summary>The main frame: it keeps the loaded source and every script it is given, which
    /// nothing runs. A new document starts with no scripts.</summary>
    public class Frame : IFrame
    {
        /// <summary>
        /// This is fixed at true because the stub has a single frame; in CefSharp, sub-frames
        /// answer false.
        /// </summary>
        public bool IsMain => true;
        public string Source { get; private set; } = "";
        public List<string> Scripts { get; } = new List<string>();

        internal void Load(string source)
        {
            lock (Scripts)
            {
                Scripts.Clear();
                Source = source;
            }
        }

        public void ExecuteJavaScriptAsync(string code)
        {
            // The script is only stored, unlike CefSharp, which runs it in the page.
            lock (Scripts)
                Scripts.Add(code);
        }

        public void GetSource(IStringVisitor visitor)
        {
            var source = Source;
            ThreadPool.QueueUserWorkItem(_ => visitor.Visit(source));
        }
    }
}
