/*
 * Reacts to CefSharp page load failures: cancelled loads are ignored, while a lost connection, an
 * unresolved host name or a timeout calls ShowNetwork on the open main form. All other error codes
 * and the other load callbacks do nothing.
 */
using CefSharp;

namespace Lormera.LockdownBrowser.Handlers
{
    sealed class LoadHandler : CefSharp.ILoadHandler
    {
        public void OnLoadError(IWebBrowser chromiumWebBrowser, LoadErrorEventArgs loadErrorArgs)
        {
            // A cancelled load is not a network failure, so it returns before the checks below.
            if (loadErrorArgs.ErrorCode == CefErrorCode.Aborted)
            {
                // -3 Operation canceled. ERR_ABORTED
                return;
            }

            // -106 the internet connection has been lost
            // -105 the host name could not be resolved
            // -7 the operation timed out
            if (loadErrorArgs.ErrorCode == CefErrorCode.InternetDisconnected ||
                loadErrorArgs.ErrorCode == CefErrorCode.NameNotResolved ||
                loadErrorArgs.ErrorCode == CefErrorCode.TimedOut)
            {
                // GetMainForm returns null when no MainForm is open, and the null-conditional call
                // then does nothing.
                AppUtils.GetMainForm()?.ShowNetwork();
            }
        }

        public void OnFrameLoadEnd(IWebBrowser chromiumWebBrowser, FrameLoadEndEventArgs frameLoadEndArgs)
        {
        }

        public void OnFrameLoadStart(IWebBrowser chromiumWebBrowser, FrameLoadStartEventArgs frameLoadStartArgs)
        {
        }

        public void OnLoadingStateChange(IWebBrowser chromiumWebBrowser, LoadingStateChangedEventArgs loadingStateChangedArgs)
        {
        }
    }
}
