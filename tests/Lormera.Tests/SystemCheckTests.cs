/*
 * Runs the diagnostics, virtual-machine and display-security code against files and environment
 * variables that the test controls rather than the real machine. MachineRoot writes the given
 * relative files under a fresh temp folder and sets WMI_STUB_ROOT to it. Code that reads paths
 * such as proc/meminfo then sees the test's contents. Each test using it clears the variable in
 * finally so later tests read the normal locations. The application test launches a real xclock
 * window. The display test reads back the log file named by DISPLAYSWITCH_LOG.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Lormera.LockdownBrowser.Security;
using Lormera.LockdownBrowser.SystemCheck;
using Xunit;

namespace Lormera.Tests
{
    public class SystemCheckTests
    {
        /// <summary>Points the WMI stand-in at a folder of the test's own that stands for /.</summary>
        private static void MachineRoot(params (string path, string text)[] files)
        {
            // A GUID name gives each call its own empty folder, so files from an earlier call are
            // not seen after the variable is repointed.
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            foreach (var (path, text) in files)
            {
                // Creates intermediate folders such as sys/class/power_supply/BAT0 before the file
                // is written.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, path)));
                File.WriteAllText(Path.Combine(root, path), text);
            }
            Environment.SetEnvironmentVariable("WMI_STUB_ROOT", root);
        }

        [Fact]
        public void BasicDataReportsMemoryInKilobytesAndTheBattery()
        {
            // Free in the report comes from MemAvailable (8192000), not MemFree (1000000), and
            // both figures keep their kB unit, printed with group separators and a K suffix.
            var meminfo = ("proc/meminfo", "MemTotal:       16384000 kB\nMemFree:         1000000 kB\nMemAvailable:    8192000 kB\n");
            try
            {
                MachineRoot(meminfo, ("sys/class/power_supply/BAT0/status", "Discharging\n"), ("sys/class/power_supply/BAT0/capacity", "42\n"));
                var report = DiagnosticsCheck.CollectBasicData().ToList();
                Assert.Contains($"   Memory:\t\tTotal={16384000:#,#}K, Free={8192000:#,#}K", report);
                // A status of Discharging yields Plugged In=No, and the capacity file's 42 becomes
                // 42%.
                Assert.Contains("   Battery Info:\tHasBattery=Yes, Plugged In=No, Pct-Remaining=42%, Hrs-Remaining=0", report);
                // Only the prefix is checked, as the test files do not fix the video line's
                // contents.
                Assert.Contains(report, line => line.StartsWith("   Video Devices:\tName="));

                // With no power_supply files under the root, the report says HasBattery=No.
                MachineRoot(meminfo);
                Assert.Contains("   Battery Info:\tHasBattery=No", DiagnosticsCheck.CollectBasicData());
            }
            finally
            {
                Environment.SetEnvironmentVariable("WMI_STUB_ROOT", null);
            }
        }

        [Fact]
        public void AppDataListsVisibleApplicationsOnlyWhileTheyRun()
        {
            // The running-application section is the lines before the first empty line of
            // CollectAppData(false), each indented by three spaces.
            string[] RunningApplications() => DiagnosticsCheck.CollectAppData(false).TakeWhile(line => line != "").ToArray();

            using var xclock = Process.Start("xclock");
            // xclock's window appears some time after the process starts, so the list is polled
            // every 100 ms for up to 30 seconds.
            var until = DateTime.Now.AddSeconds(30);
            while (!RunningApplications().Contains("   xclock"))
            {
                Assert.True(DateTime.Now < until, "xclock's window was not listed");
                Thread.Sleep(100);
            }

            xclock.Kill();
            xclock.WaitForExit();
            // Gives the listing time to drop the closed window before checking that it is gone.
            Thread.Sleep(500);
            Assert.DoesNotContain("   xclock", RunningApplications());
        }

        /// <summary>
        /// The DMI product name decides the result: VirtualBox gives true, while this board model
        /// gives false.
        /// </summary>
        [Theory]
        [InlineData("VirtualBox\n", true)]
        [InlineData("Standard PC (Q35 + ICH9, 2009)\n", false)]
        public void VirtualMachineIsToldByTheModel(string model, bool isVirtual)
        {
            try
            {
                MachineRoot(("sys/class/dmi/id/product_name", model));
                Assert.Equal(isVirtual, VirtualMachineCheck.IsRunningInVM());
            }
            finally
            {
                Environment.SetEnvironmentVariable("WMI_STUB_ROOT", null);
            }
        }

        [Fact]
        public void DisplaySecurityAsksForTheInternalDisplayWhenScreensAreExtended()
        {
            // The log starts empty, so any lines it holds afterwards were written during this
            // test.
            var log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("DISPLAYSWITCH_LOG", log);
            try
            {
                new DisplaySecurity().StartExtendedDisplaySecurity();
                // The check is given time to finish writing before the log is read; exactly one
                // line, /internal, is expected.
                Thread.Sleep(500);
                Assert.Equal(new[] { "/internal" }, File.ReadAllLines(log));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DISPLAYSWITCH_LOG", null);
                File.Delete(log);
            }
        }
    }
}
