namespace Lormera.LockdownBrowser.SystemCheck;

using System;
using System.Management;

public static class BatteryCheck
{
	public static bool HasBattery { get; private set; }
	public static bool IsOnBattery { get; private set; }
	public static int PctRemaining { get; private set; }
	public static double HrsRemaining { get; private set; }

	/// <summary>
	/// Fills the properties from WMI's Win32_Battery; no instance means no battery.
	/// </summary>
	public static void GetBatteryInfo()
	{
		HasBattery = false;
		IsOnBattery = false;
		PctRemaining = 0;
		HrsRemaining = 0;

		var searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_Battery"));
		foreach (var battery in searcher.Get())
		{
			HasBattery = true;
			// BatteryStatus 1 is discharging, so the machine runs on the battery.
			IsOnBattery = Convert.ToInt32(battery["BatteryStatus"]) == 1;
			PctRemaining = Convert.ToInt32(battery["EstimatedChargeRemaining"]);
			// EstimatedRunTime is in minutes.
			HrsRemaining = Math.Round(Convert.ToDouble(battery["EstimatedRunTime"]) / 60, 1);
		}
	}
}
