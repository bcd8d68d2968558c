/*
 * Injects script into each new JavaScript context of the main frame: external.IsSecure returns
 * true, and external.CloseBrowser and print post 'close' and 'print' through CefSharp.PostMessage
 * for the host to handle. The other render-process callbacks do nothing.
 */
using CefSharp;
using System.Windows.Forms;

namespace Lormera.LockdownBrowser.Handlers
{
    internal class RenderProcessMessageHandler : IRenderProcessMessageHandler
    {
        void IRenderProcessMessageHandler.OnContextCreated(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
        {
            // Only the top-level frame gets these functions; iframes keep their own.
            if (frame.IsMain)
            {
                // Runs on every context creation, so the functions are defined again after each
                // main-frame navigation.
                frame.ExecuteJavaScriptAsync("external.IsSecure = function() { return true };");

                frame.ExecuteJavaScriptAsync("external.CloseBrowser = function() { CefSharp.PostMessage('close') };");

                frame.ExecuteJavaScriptAsync("print = function() { CefSharp.PostMessage('print') };");
            }
        }

        void IRenderProcessMessageHandler.OnFocusedNodeChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IDomNode node)
        {
        }

        void IRenderProcessMessageHandler.OnContextReleased(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
        {
        }

        void IRenderProcessMessageHandler.OnUncaughtException(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, JavascriptException exception)
        {
        }
    }
}
