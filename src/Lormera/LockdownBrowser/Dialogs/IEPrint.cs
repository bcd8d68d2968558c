/*
 * Navigation starts in the constructor, and the DocumentCompleted handler wired in
 * InitializeComponent opens the print dialog, so the dialog appears each time that event fires.
 */
using System.Windows.Forms;

namespace Lormera.LockdownBrowser.Dialogs
{
    /// <summary>
    /// Shows the file in the Windows WebBrowser control and opens its print dialog once the
    /// document has loaded.
    /// </summary>
    public class IEPrint : Form
    {
        private WebBrowser webBrowser;

        public IEPrint(string fileName)
        {
            InitializeComponent();
            webBrowser.Navigate(fileName);
        }

        private void WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            webBrowser.ShowPrintDialog();
        }

        private void InitializeComponent()
        {
            webBrowser = new WebBrowser();
            SuspendLayout();

            // 
            // webBrowser
            // 
            webBrowser.Dock = DockStyle.Fill;
            webBrowser.Name = "webBrowser";
            webBrowser.DocumentCompleted += WebBrowser_DocumentCompleted;
            // 
            // IEPrint
            // 
            ClientSize = new System.Drawing.Size(800, 600);
            Controls.Add(webBrowser);
            Name = "IEPrint";
            Text = Properties.Resources.Title;

            ResumeLayout(false);
        }
    }
}
