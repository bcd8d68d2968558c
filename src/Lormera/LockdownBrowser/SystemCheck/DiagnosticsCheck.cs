/*
 * Builds a plain-text diagnostics report as lists of lines. CollectBasicData joins machine facts
 * (OS, user, admin rights, memory, disk, network, video, audio, battery, .NET) with the
 * application's own title, location, version, settings and allowed apps. CollectAppData lists
 * visible windowed applications and then every process. Most facts come from WMI queries, the
 * registry and Windows Forms SystemInformation. The running-application names live in a static
 * list filled by a window-enumeration callback, so two reports built at once would mix their
 * results.
 */
namespace Lormera.LockdownBrowser.SystemCheck;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Helpers;
using Microsoft.Win32;
using Security;

public static class DiagnosticsCheck
{
	public static IEnumerable<string> CollectBasicData()
	{
		var data = new List<string>();
		data.AddRange(GetBasicInfo());
		// Empty strings serve as blank separator lines between report sections.
		data.Add("");
		data.AddRange(GetLDBInfo());
		data.Add("");
		return data;
	}

	public static IEnumerable<string> CollectAppData(bool getCpuPercentage)
	{
		var data = new List<string>();
		data.AddRange(GetRunningApplications());
		data.Add("");
		data.AddRange(GetRunningProcesses(getCpuPercentage));
		return data;
	}

	private static IEnumerable<string> GetBasicInfo()
	{
		// Tab counts differ per label so values line up in one column; continuation lines below
		// start with three tabs to sit under the first value.
		var data = new List<string>
		{
			"BASIC INFO:",
			$"   Computer Name:\t{SystemInformation.ComputerName}",
			$"   Operating System:\t{GetOSInfo()}",
			$"   Domain:\t\t{SystemInformation.UserDomainName}",
			$"   User:\t\t{SystemInformation.UserName}",
		};

		var windowsIdentity = WindowsIdentity.GetCurrent();
		var principal = new WindowsPrincipal(windowsIdentity);
		// Checks the token of the running process, so under UAC a non-elevated administrator
		// reports No.
		var isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
		data.Add($"   IsAdmin:\t\t{(isAdmin ? "Yes" : "No")}");

		data.Add($"   Memory:\t\t{GetMemoryInfo()}");
		// Only drive C: is reported.
		data.Add($"   Disk:\t\t{GetDiskInfo("C:")}");
		data.Add($"   Number of CPUs:\t{Environment.ProcessorCount}");
		data.Add($"   Proxy:\t\t{GetProxyInfo()}");

		var networkDevices = GetNetworkDeviceInfo();
		if (networkDevices.Count == 0)
		{
			data.Add("   Network Devices:\tnone");
		}
		else
		{
			// The first device shares the label line and the rest are indented beneath it; with no
			// devices a single "none" line is written instead.
			data.Add($"   Network Devices:\t{networkDevices[0]}");
			for (var i = 1; i < networkDevices.Count; i++)
			{
				data.Add($"\t\t\t{networkDevices[i]}");
			}
		}

		data.Add($"   Number Monitors:\t{SystemInformation.MonitorCount}");

		var videoDevices = GetVideoDeviceInfo();
		if (videoDevices.Count == 0)
		{
			data.Add("   Video Devices:\t\t\tnone???");
		}
		else
		{
			data.Add($"   Video Devices:\t{videoDevices[0]}");
			for (var i = 1; i < videoDevices.Count; i++)
			{
				data.Add($"\t\t\t{videoDevices[i]}");
			}
		}

		var audioDevices = GetAudioDeviceInfo();
		if (audioDevices.Count == 0)
		{
			data.Add("   Audio Devices:\t\tnone");
		}
		else
		{
			data.Add($"   Audio Devices:\t{audioDevices[0]}");
			for (var i = 1; i < audioDevices.Count; i++)
			{
				data.Add($"\t\t\t{audioDevices[i]}");
			}
		}

		// Called before the BatteryCheck properties are read; the plugged-in and remaining figures
		// are only appended when HasBattery is true.
		BatteryCheck.GetBatteryInfo();
		var batteryLine = $"   Battery Info:\tHasBattery={(BatteryCheck.HasBattery ? "Yes" : "No")}" + (!BatteryCheck.HasBattery
			? ""
			: $", Plugged In={(BatteryCheck.IsOnBattery ? "No" : "Yes")}, " +
			  $"Pct-Remaining={BatteryCheck.PctRemaining}%, " +
			  $"Hrs-Remaining={BatteryCheck.HrsRemaining}");
		data.Add(batteryLine);

		var dotNetVersions = GetDotNetInfo();
		// A null result means the NDP registry key is absent.
		if (dotNetVersions == null)
		{
			data.Add("   .Net VERSIONS:\t\tNone");
		}
		else
		{
			data.Add($"   .Net Versions:\t{dotNetVersions[0]}");
			for (var i = 1; i < dotNetVersions.Count; i++)
			{
				data.Add($"\t\t\t{dotNetVersions[i]}");
			}
		}

		return data;
	}

	private static string GetOSInfo()
	{
		var registryKey = Registry.LocalMachine;
		var productName = "";

		// "32-bit" is a bad name... it means this is not a 64 bit OS.
		var architecture = "32-bit";

		// ProductName is read from the native key first; if the Wow6432Node mirror also opens, the
		// OS is marked 64-bit and its ProductName replaces the first one. Example: on a 64-bit
		// machine both keys open, giving "<name> 64-bit, <service pack>".
		var osRootRegistryKey = registryKey.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
		var osRootRegistryKey64 = registryKey.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows NT\\CurrentVersion");

		if (osRootRegistryKey != null)
		{
			productName = osRootRegistryKey.GetValue("ProductName").ToString();
		}

		if (osRootRegistryKey64 != null)
		{
			architecture = "64-bit";
			productName = osRootRegistryKey64.GetValue("ProductName").ToString();
		}

		var servicePackRevision = Environment.OSVersion.ServicePack;

		// Microsoft no longer supports XP, so a name must be made up.
		if (productName == "")
		{
			productName = TestForWindowsXP();
		}

		return $"{productName} {architecture}, {servicePackRevision}";
	}

	private static string TestForWindowsXP()
	{
		var versionMajor = Environment.OSVersion.Version.Major;
		var versionMinor = Environment.OSVersion.Version.Minor;
		var productName = "unknown";

		// Major 5 with minor above 0 covers 5.1 and 5.2, so 5.1 gives "Windows XP"; 5.0 and every
		// other version give "unknown".
		if (versionMajor == 5 && versionMinor > 0)
		{
			productName = "Windows XP";
		}

		return productName;
	}

	private static List<string>? GetDotNetInfo()
	{
		// Opens the registry key for the .NET Framework entry.
		var ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP");
		if (ndpKey == null)
		{
			return null;
		}

		var versions = new List<string>();
		foreach (var versionKeyName in ndpKey.GetSubKeyNames())
		{
			// The CDF subkey is skipped; every other subkey name becomes a line, e.g. "v4" with SP
			// 0 stays "v4" while "v3.5" with SP 2 becomes "v3.5, SP 2".
			if (versionKeyName == "CDF")
			{
				continue;
			}

			var servicePack = "";
			var versionKey = ndpKey.OpenSubKey(versionKeyName);
			if (versionKey != null)
			{
				if ((int)versionKey.GetValue("SP", 0) != 0)
				{
					servicePack = ", SP " + versionKey.GetValue("SP", 0);
				}
			}

			versions.Add($"{versionKeyName}{servicePack}");
		}

		return versions;
	}

	private static string GetProxyInfo()
	{
		var testUri = new Uri("https://www.assessment-vendor.example");
		var defaultProxy = WebRequest.DefaultWebProxy.GetProxy(testUri);

		// GetProxy returns the destination URI itself when no proxy applies, so equality means
		// "none".
		return defaultProxy != testUri ? defaultProxy.ToString() : "none";
	}

	private static string GetMemoryInfo()
	{
		using var searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM CIM_OperatingSystem"));
		using var operatingSystems = searcher.Get();
		var sb = new StringBuilder();
		// Each WMI instance appends its pair of values with no separator between instances. The
		// #,# format groups thousands, e.g. 16777216 prints as 16,777,216K, while 0 prints as an
		// empty number.
		foreach (var queryObj in operatingSystems)
		{
			// WMI reports these in kilobytes, shown as they are with the K suffix.
			var totalMemoryKb = Convert.ToInt32(queryObj["TotalVisibleMemorySize"]);
			var freeMemoryKb = Convert.ToInt32(queryObj["FreePhysicalMemory"]);
			sb.Append($"Total={totalMemoryKb:#,#}K, ");
			sb.Append($"Free={freeMemoryKb:#,#}K");
		}

		return sb.ToString();
	}

	private static string GetDiskInfo(string drive)
	{
		var disk = new ManagementObject($"win32_logicaldisk.deviceid=\"{drive}\"");
		disk.Get();
		// Bytes are divided by 1024³ = 1,073,741,824; e.g. 512,110,190,592 bytes gives 476.94Gb
		// with N2.
		var sizeGb = Convert.ToDouble(disk["Size"]) / (1024 * 1024 * 1024);
		var freeSpaceGb = Convert.ToDouble(disk["FreeSpace"]) / (1024 * 1024 * 1024);

		return $"Total={sizeGb:N2}Gb, Free={freeSpaceGb:N2}Gb";
	}

	private static List<string> GetAudioDeviceInfo()
	{
		using var searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_SoundDevice"));
		using var soundDevices = searcher.Get();
		var data = new List<string>();
		foreach (var queryObj in soundDevices)
		{
			var name = queryObj["Name"];
			var mfg = queryObj["Manufacturer"];
			var status = queryObj["Status"];
			data.Add($"Name={name}, Mfg={mfg}, Status={status}");
		}

		return data;
	}

	private static List<string> GetNetworkDeviceInfo()
	{
		var data = new List<string>();

		foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
		{
			// Only interfaces typed Ethernet are listed, so wireless and loopback adapters are
			// left out.
			if (networkInterface.NetworkInterfaceType.ToString() != "Ethernet")
			{
				continue;
			}

			var networkDeviceName = networkInterface.Name;
			var status = networkInterface.OperationalStatus.ToString();

			foreach (var addressInformation in networkInterface.GetIPProperties().UnicastAddresses)
			{
				var ipAddress = addressInformation.Address.ToString();

				// skip ipv6
				if (addressInformation.Address.AddressFamily == AddressFamily.InterNetworkV6)
				{
					continue;
				}

				// One line per IPv4 address; the address is left-aligned in 15 characters, the
				// width of the longest dotted IPv4 text, so the Status column lines up.
				data.Add($"Address={ipAddress,-15} Status={status}, Name={networkDeviceName}");
			}
		}

		return data;
	}

	private static List<string> GetVideoDeviceInfo()
	{
		using var searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_VideoController"));
		using var videoControllers = searcher.Get();
		var data = new List<string>();
		foreach (var queryObj in videoControllers)
		{
			var name = queryObj["Name"];
			var status = queryObj["Status"];
			var mode = queryObj["VideoModeDescription"];
			data.Add($"Name={name}, Status={status}, Mode={mode}");
		}

		return data;
	}

	private static IEnumerable<string> GetLDBInfo()
	{
		var data = new List<string>
		{
			Properties.Resources.Title + " INFO:",
			$"Location\t{AppUtils.GetAssemblyPath()}",
			$"Version\t\t{AppUtils.GetAssemblyVersion()}",
			"Settings:",
		};
		var settings = Settings.GetAllAppSettings();
		// Setting names are left-aligned in a 25-character column so the values align.
		data.AddRange(settings.Select(setting => $"   {setting.Name,-25}  {setting.Value}"));

		data.Add("Allowed Apps:");
		var apps = Settings.GetSettingList("allowedApplications");
		data.AddRange(apps.Select(app => $"   {app}"));

		return data;
	}

	/// <summary>
	/// Shared by GetRunningApplications and the enumeration callback it passes to
	/// EnumDesktopWindows.
	/// </summary>
	private static readonly DesktopUtils desktopUtils = new();

	private static IEnumerable<string> GetRunningApplications()
	{
		var data = new List<string>();
		// Cleared before enumeration because the callback appends to this static list, which would
		// otherwise keep names from an earlier report.
		runningApplicationNames.Clear();
		desktopUtils.EnumDesktopWindows(EnumWindowsProcVisible);
		data.Add($"RUNNING APPLICATIONS ({runningApplicationNames.Count}):");
		data.AddRange(runningApplicationNames.OrderBy(t => t).Select(t => "   " + t));

		return data;
	}

	/// <summary>
	/// Filled anew by each report, so it lists only what runs now.
	/// </summary>
	private static readonly List<string> runningApplicationNames = new();

	/// <summary>
	/// Runs once per desktop window: the lower-cased exe name of each visible window is recorded
	/// once, so several windows of one program count as one application. Returning true keeps the
	/// enumeration going.
	/// </summary>
	private static bool EnumWindowsProcVisible(IntPtr hWnd, int lParam)
	{
		var appname = desktopUtils.GetExeName(hWnd).ToLower();
		if (desktopUtils.WindowIsVisible(hWnd) && !runningApplicationNames.Contains(appname))
		{
			runningApplicationNames.Add(appname);
		}

		return true;
	}

	private static IEnumerable<string> GetRunningProcesses(bool getCpuPercentage)
	{
		var data = new List<string>();
		var processes = Process.GetProcesses();
		data.Add($"RUNNING PROCESSES ({processes.Count()}):");

		var procInfoList = new List<ProcessInfo>();
		foreach (var process in processes)
		{
			// When getCpuPercentage is true, each process costs a wait of about 110 ms, so the
			// report slows as the process count grows. When it is false, every value is 0 and the
			// stable sort keeps GetProcesses order.
			var cpu = getCpuPercentage ? GetCPUPercentage(process) : 0;
			procInfoList.Add(new ProcessInfo
			{
				Name = process.ProcessName,
				Title = process.MainWindowTitle,
				CpuPercentage = cpu > 100 ? 100 : cpu,
				MemUsage = process.WorkingSet64,
			});
		}

		foreach (var procInfo in procInfoList.OrderByDescending(t => t.CpuPercentage))
		{
			var cpuPct = getCpuPercentage ? $"CPU={procInfo.CpuPercentage:N0}%\t" : "";
			// Working set is shown in kilobytes, e.g. 52,428,800 bytes gives Memory=51,200K.
			data.Add($"   {cpuPct}Memory={procInfo.MemUsage / 1024:N0}K\tName={procInfo.Name}");
		}

		return data;
	}

	private static float GetCPUPercentage(Process process)
	{
		try
		{
			using var cpuCounter = new PerformanceCounter("Process", "% Processor Time", process.ProcessName);
			// The first NextValue only starts the sample; the second, taken after the wait, gives
			// the rate. Dividing by the CPU count scales it to total capacity, e.g. 200 on 4 CPUs
			// gives 50.
			cpuCounter.NextValue();
			Thread.Sleep(110);
			return cpuCounter.NextValue() / Environment.ProcessorCount;
		}
		catch (Exception)
		{
			// Any failure, such as a process that has already exited, yields -1.
			return -1;
		}
	}
}
