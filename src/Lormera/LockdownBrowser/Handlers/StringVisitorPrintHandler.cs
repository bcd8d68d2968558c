/*
 * Receives a page's text from CefSharp, saves it as a temporary .html file and passes its path to
 * FileCreated subscribers.
 */
using CefSharp;
using System;
using System.IO;
using System.Windows.Forms;

namespace Lormera.LockdownBrowser.Handlers
{
    sealed class StringVisitorPrintHandler : IStringVisitor, IDisposable
    {
        public event EventHandler<string> FileCreated;

        public void Dispose()
        {
            // Drops subscribers, so a later Visit writes the file but notifies nobody.
            FileCreated = null;
        }

        public void Visit(string str)
        {
            string path = null;
            try
            {
                path = AppUtils.CreateTempFile(str);
                FileCreated?.Invoke(this, path);
            }
            catch (Exception)
            {
                // Covers a throwing subscriber too; path is null if creation failed, and
                // File.Exists(null) returns false.
                if (File.Exists(path))
                    File.Delete(path);
            }
        }
    }
}
