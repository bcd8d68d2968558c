using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Lormera.LockdownBrowser.Security
{
    public class DisplaySecurity
    {
        private bool _reenableExtendedDisplays;

        /* The system displays must be maintained, meaning that the user should not be able
         * to extend the display onto a second monitor.
         * This method switches to the internal display only, and switches back again
         * whenever the display settings change.
         */
        public void StartExtendedDisplaySecurity()
        {
            // Switching before subscribing means the wait for the switch to settle finishes before
            // this class starts reacting to display changes.
            DisableExtendedDisplays();
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        public void StopExtendedDisplaySecurity()
        {
            // Unsubscribe before re-extending, or the handler would see the new extended display
            // and switch straight back to internal.
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            EnableExtendedDisplays();
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // if re-enabled, disable it again
            Form.ActiveForm?.Invoke(new Action(DisableExtendedDisplays));
        }

        private bool DoExtendedDisplaysExist()
        {
            return Screen.AllScreens.Any(s => !s.Primary);
        }

        private void DisableExtendedDisplays()
        {
            try
            {
                if (DoExtendedDisplaysExist())
                {
                    RunDisplaySwitcher(true);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("DisableExtendedDisplays() failed: " + e.Message);
            }
        }

        private void EnableExtendedDisplays()
        {
            try
            {
                if (_reenableExtendedDisplays &&
                    !DoExtendedDisplaysExist())
                {
                    RunDisplaySwitcher(false);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("EnableExtendedDisplays() failed: " + e.Message);
            }
        }

        private void RunDisplaySwitcher(bool disableExtendedDisplays)
        {
            // is this is a 64 bit system the correct folder is "%windir%\sysnative". By default system32 refers to
            // %WinDir%\SysWOW64, because that's where 32-bit emulated applications reside. However, 
            // sysnative is a special alias that can only be used from a 32-bit application and opens the
            // actual system directory.
            var actualSystemFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "sysnative");
            if (!Directory.Exists(actualSystemFolder))
            {
                // Falls back to the normal system folder when the sysnative alias is absent, as in
                // a 64-bit process or on 32-bit Windows.
                actualSystemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
            }

            Process.Start(new ProcessStartInfo
            {
                FileName = Path.Combine(actualSystemFolder, "displayswitch"),
                Arguments = disableExtendedDisplays ? "/internal" : "/extend"
            });
            // Set only after Process.Start returns, so Stop re-extends only after a successful
            // switch to internal, and a second Stop does nothing.
            _reenableExtendedDisplays = disableExtendedDisplays;

            // to ensure that the display is updated, do not continue until the display has
            // been updated, with a timeout of about 5 seconds
            int timeout = 5;
            int count = 0;
            // Waits while the screens still look as they did before the switch, up to 5 sleeps,
            // then carries on either way.
            while (DoExtendedDisplaysExist() == disableExtendedDisplays &&
                    count++ < timeout)
            {
                Thread.Sleep(1000);
            }
        }
    }
}
