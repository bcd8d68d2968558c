/*
 * Hosts the embedded browser over the whole form and brackets it with the security helpers.
 * Loading the form starts the display guard, the voice-activation guard and the window monitor,
 * and only then loads the start page. Closing stops the same three in reverse order. A hidden
 * network panel covers the browser when ShowNetwork is called, and its button hides the panel
 * again and reloads. A close message from the page, or an uncaught exception reported through
 * ExceptionHandler, closes the form by queuing Close on the UI thread.
 */
using System;
using System.Windows.Forms;
using Lormera.LockdownBrowser.EmbeddedBrowser;
using Lormera.LockdownBrowser.Handlers;
using Lormera.LockdownBrowser.Properties;
using Lormera.LockdownBrowser.Security;

namespace Lormera.LockdownBrowser
{
    public class MainForm : Form
    {
        private readonly string _startUrl;
        private readonly DeskTopSecurity _deskTopSecurity;
        private readonly DisplaySecurity _displaySecurity = new DisplaySecurity();
        private readonly VoiceSettingsSecurity _voiceSettingsSecurity = new VoiceSettingsSecurity();
        private CefWebBrowser browser;
        private Panel networkPanel;
        private Label networkLabel;
        private Button networkButton;

        public MainForm(string startUrl)
        {
            _startUrl = startUrl;
            // This must be created before InitializeComponent, because InitializeComponent passes
            // it to the browser; if the two lines were swapped, the browser would receive null.
            _deskTopSecurity = new DeskTopSecurity(this);
            InitializeComponent();
            ExceptionHandler.OnUncaughtException += ExceptionHandler_OnUncaughtException;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _displaySecurity.StartExtendedDisplaySecurity();
            _voiceSettingsSecurity.StartVoiceActivationSecurity();
            _deskTopSecurity.EnableWindowMonitor(true);
            browser.Load(_startUrl);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The event belongs to ExceptionHandler, not to this form, so it is removed first;
            // otherwise an exception reported during or after shutdown would still call
            // BeginInvoke on this form.
            ExceptionHandler.OnUncaughtException -= ExceptionHandler_OnUncaughtException;
            _deskTopSecurity.EnableWindowMonitor(false);
            _voiceSettingsSecurity.StopVoiceActivationSecurity();
            _displaySecurity.StopExtendedDisplaySecurity();
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Called from the browser's thread when the page cannot load for want of a network.
        /// </summary>
        public void ShowNetwork()
        {
            if (InvokeRequired)
            {
                // BeginInvoke returns at once, so the browser's thread does not wait for the UI
                // thread.
                BeginInvoke(new Action(ShowNetwork));
                return;
            }

            networkPanel.Visible = true;
            // The panel and the browser both fill the form, so the panel has to be in front to
            // cover the page.
            networkPanel.BringToFront();
        }

        private void NetworkButton_Click(object sender, EventArgs e)
        {
            networkPanel.Visible = false;
            // If the network is still down, the reload fails again and ShowNetwork brings the
            // panel back.
            browser.Reload();
        }

        private void Browser_CloseBrowser(object sender, EventArgs e)
        {
            // The page's message arrives off the UI thread.
            BeginInvoke(new Action(Close));
        }

        private void ExceptionHandler_OnUncaughtException()
        {
            // Queuing Close lets this handler return before the form starts closing.
            BeginInvoke(new Action(Close));
        }

        private void InitializeComponent()
        {
            browser = new CefWebBrowser(_deskTopSecurity);
            networkPanel = new Panel();
            networkLabel = new Label();
            networkButton = new Button();
            networkPanel.SuspendLayout();
            SuspendLayout();

            // 
            // browser
            // 
            browser.Name = "browser";
            browser.CloseBrowser += Browser_CloseBrowser;
            // 
            // networkPanel
            // 
            networkPanel.Controls.Add(networkButton);
            networkPanel.Controls.Add(networkLabel);
            networkPanel.Dock = DockStyle.Fill;
            networkPanel.Name = "networkPanel";
            networkPanel.Visible = false;
            // 
            // networkLabel
            // 
            networkLabel.Dock = DockStyle.Top;
            networkLabel.Height = 60;
            networkLabel.Name = "networkLabel";
            networkLabel.Text = "The network connection is unavailable.";
            networkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // networkButton
            // 
            networkButton.Location = new System.Drawing.Point(20, 70);
            networkButton.Name = "networkButton";
            networkButton.Size = new System.Drawing.Size(120, 30);
            networkButton.Text = "Try again";
            networkButton.Click += NetworkButton_Click;
            // 
            // MainForm
            // 
            ClientSize = new System.Drawing.Size(1024, 768);
            Controls.Add(networkPanel);
            Controls.Add(browser);
            Name = "MainForm";
            Text = Resources.Title;
            WindowState = FormWindowState.Maximized;

            networkPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
