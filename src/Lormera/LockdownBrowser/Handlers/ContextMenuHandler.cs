using CefSharp;

namespace Lormera.LockdownBrowser.Handlers
{
    sealed class ContextMenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IMenuModel model)
        {
            // An empty menu is not shown, so there is no right-click menu at all.
            model.Clear();
        }
    }
}
