using CefSharp;

namespace Lormera.LockdownBrowser.Handlers
{
    sealed class LifeSpanHandler : ILifeSpanHandler
    {
        public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, out IWebBrowser newBrowser)
        {
            // A new window would escape the lockdown, so the popup is cancelled and its URL loads
            // in the same browser.
            newBrowser = null;
            chromiumWebBrowser.LoadUrl(targetUrl);
            return true;
        }
    }
}
