using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Lormera.LockdownBrowser;
using Lormera.LockdownBrowser.Dialogs;
using Lormera.LockdownBrowser.EmbeddedBrowser;
using Lormera.LockdownBrowser.Handlers;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lormera.Tests
{
    public class BrowserTests
    {
        /// <summary>Runs the program's own start on a thread of its own, on the URL given.</summary>
        private sealed class RunningProgram : IDisposable
        {
            private readonly Thread _thread;
            public MainForm Form;
            public ChromiumWebBrowser Chromium;

            public RunningProgram(string url)
            {
                // Main takes a single string[] parameter, so the URL array is wrapped in an
                // object[]; passed unwrapped, its strings would be treated as separate arguments.
                _thread = new Thread(() => typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { new[] { url } }));
                // WinForms needs an STA thread, and Main's STAThread attribute has no effect on a
                // thread started this way.
                _thread.SetApartmentState(ApartmentState.STA);
                _thread.Start();
                // The lambda stores the form as soon as it can be found, so Form is set once the
                // wait ends.
                WaitFor(() => (Form = AppUtils.GetMainForm()) != null);
                Chromium = (ChromiumWebBrowser)Form.Controls.Find("browser", true)[0].Controls[0];
            }

            public Frame Frame => (Frame)Chromium.GetMainFrame();

            /// <summary>
            /// Application.Run returns once the main form closes, which ends the thread. Join gives
            /// true when that happens and false after 30 seconds.
            /// </summary>
            public bool Closed => _thread.Join(30000);

            public void Dispose()
            {
                // The form belongs to the program's thread, so Close is queued there; a thread
                // that has already ended needs nothing closed.
                if (_thread.IsAlive)
                    Form.BeginInvoke(new Action(Form.Close));
                Assert.True(Closed);
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(50);
            }
        }

        private static string PageFile(string text)
        {
            return new Uri(AppUtils.CreateTempFile($"<html><body>{text}</body></html>")).AbsoluteUri;
        }

        [Fact]
        public void StartLoadsPageWithHooksAndTurnsVoiceActivationOffWhileOpen()
        {
            const string voiceKey = @"Software\Microsoft\Speech_OneCore\Preferences";
            using (var key = Registry.CurrentUser.CreateSubKey(voiceKey))
                key.SetValue("VoiceActivationOn", 1);
            try
            {
                using (var program = new RunningProgram(PageFile("exam")))
                {
                    // Frame.Load clears the scripts for each new document, so a count of 3 means
                    // the hooks for this page have all been injected.
                    WaitFor(() => program.Frame.Scripts.Count == 3);
                    Assert.Contains("exam", program.Frame.Source);
                    Assert.Contains(program.Frame.Scripts, script => script.Contains("CefSharp.PostMessage('close')"));
                    Assert.Contains(program.Frame.Scripts, script => script.StartsWith("print = "));
                    // While the program is open, the value set to 1 above must read 0; after
                    // dispose it must read 1 again.
                    Assert.Equal(0, Registry.CurrentUser.OpenSubKey(voiceKey).GetValue("VoiceActivationOn"));
                }
                Assert.Equal(1, Registry.CurrentUser.OpenSubKey(voiceKey).GetValue("VoiceActivationOn"));
            }
            finally
            {
                // This removes the whole tree, so the test leaves no Speech_OneCore key behind.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Speech_OneCore");
            }
        }

        [Fact]
        public void PageCloseMessageClosesTheWindow()
        {
            using var program = new RunningProgram(PageFile("exam"));
            WaitFor(() => program.Frame.Scripts.Count == 3);
            program.Chromium.PostMessage("close");
            Assert.True(program.Closed);
        }

        [Fact]
        public void UnresolvedHostShowsNetworkScreenWhichReloadsButAbortedLoadDoesNot()
        {
            using var program = new RunningProgram(PageFile("exam"));
            var networkPanel = program.Form.Controls.Find("networkPanel", true)[0];
            WaitFor(() => program.Frame.Scripts.Count == 3);

            // An aborted load alone must not show the network screen.
            program.Chromium.LoadHandler.OnLoadError(program.Chromium, new LoadErrorEventArgs(CefErrorCode.Aborted));
            // Invoke waits until the UI thread has run this empty action, so any BeginInvoke
            // queued before it has already run when Visible is checked.
            program.Form.Invoke(new Action(() => { }));
            Assert.False(networkPanel.Visible);

            // A .invalid host never resolves, so this load fails and the panel must appear.
            program.Chromium.LoadUrl("http://lormera-test.invalid/");
            WaitFor(() => networkPanel.Visible);

            var networkButton = (Button)program.Form.Controls.Find("networkButton", true)[0];
            // The click hides the panel and reloads the same unreachable address, so the load
            // fails again and the panel comes back.
            program.Form.Invoke(new Action(networkButton.PerformClick));
            Assert.False(networkPanel.Visible);
            WaitFor(() => networkPanel.Visible);
        }

        [Fact]
        public void PopupLoadsInTheSameBrowserAndContextMenuIsEmpty()
        {
            using var browser = new CefWebBrowser(null);
            var chromium = (ChromiumWebBrowser)browser.Controls[0];
            var frame = (Frame)chromium.GetMainFrame();

            // The popup's page must show up in this same browser's frame.
            chromium.OpenPopup(PageFile("popup"));
            WaitFor(() => frame.Source.Contains("popup"));

            var menu = new MenuModel();
            menu.Items.Add("Reload", chromium.Reload);
            chromium.MenuHandler.OnBeforeContextMenu(chromium, chromium, frame, menu);
            Assert.Equal(0, menu.Count);
        }

        [Fact]
        public void PrintHandlerWritesSourceToTempFileAndDeletesItWhenSubscriberThrows()
        {
            using var browser = new CefWebBrowser(null);
            var chromium = (ChromiumWebBrowser)browser.Controls[0];
            chromium.LoadUrl(PageFile("to print"));
            WaitFor(() => chromium.GetMainFrame() is Frame { Source: var source } && source.Contains("to print"));

            string path = null, printed = null;
            var handler = new StringVisitorPrintHandler();
            handler.FileCreated += (sender, fileName) =>
            {
                printed = File.ReadAllText(fileName);
                path = fileName;
                // The handler must delete the temp file even when a subscriber throws.
                throw new InvalidOperationException("no printer");
            };
            chromium.GetMainFrame().GetSource(handler);

            WaitFor(() => path != null);
            Assert.EndsWith(".html", path);
            Assert.Contains("to print", printed);
            WaitFor(() => !File.Exists(path));
        }

        [Fact]
        public void LogErrorAppendsLineStampedWithTheTwentyFourHourClock()
        {
            // A fresh folder makes the log start empty, so exactly two lines are expected.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            ExceptionHandler.Initialize(folder);

            // The hour is read before and after logging so that a run crossing the hour still
            // passes. At 13:05 a 24-hour stamp reads 13 and matches, while a 12-hour stamp would
            // read 01 and fail.
            var hourBefore = DateTime.Now.Hour;
            ExceptionHandler.LogError("first");
            ExceptionHandler.LogError("second");
            var hourAfter = DateTime.Now.Hour;

            var lines = File.ReadAllLines(Path.Combine(folder, "LORMERASecureTestingBrowserError.log"));
            Assert.Equal(2, lines.Length);
            var match = Regex.Match(lines[1], @"^\d\d/\d\d/\d\d (\d\d):\d\d:\d\d second$");
            Assert.True(match.Success, lines[1]);
            Assert.Contains(int.Parse(match.Groups[1].Value), new[] { hourBefore, hourAfter });
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SystemHealthTabClearDisposesAddedControls()
        {
            using var tab = new SystemHealthTab();
            var label = new Label();
            tab.Add(label);
            tab.Clear();
            Assert.True(label.IsDisposed);
            // The test expects Add to put controls into the tab's first child, so that child must
            // be empty after Clear.
            Assert.Empty(tab.Controls[0].Controls.Cast<Control>());
        }
    }
}
