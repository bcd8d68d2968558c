using System;
using System.Windows.Forms;

namespace Lormera.LockdownBrowser.Security
{
    public class DeskTopSecurity
    {
        private readonly Form _mainForm;
        private readonly Timer _windowMonitor = new Timer { Interval = 1000 };

        public DeskTopSecurity(Form mainForm)
        {
            _mainForm = mainForm;
            _windowMonitor.Tick += WindowMonitor_Tick;
        }

        /// <summary>
        /// While on, the main form is brought back to the front whenever another application takes
        /// it; windows of this program, such as the print dialog, need it off.
        /// </summary>
        public void EnableWindowMonitor(bool enable)
        {
            _windowMonitor.Enabled = enable;
        }

        private void WindowMonitor_Tick(object sender, EventArgs e)
        {
            // ActiveForm is null when no window of this program is active.
            if (Form.ActiveForm == null)
            {
                _mainForm.Activate();
            }
        }
    }
}
