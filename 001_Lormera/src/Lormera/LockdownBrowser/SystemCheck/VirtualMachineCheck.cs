namespace Lormera.LockdownBrowser.SystemCheck;

using System.Management;

public static class VirtualMachineCheck
{
	/// <summary>
	/// A Model containing "virtual" counts as a VM, matched without regard to case; other
	/// hypervisors are not detected.
	/// </summary>
	public static bool IsRunningInVM()
	{
		var win32ComputerSystem = new ManagementObjectSearcher("Select * from Win32_ComputerSystem");
		foreach (ManagementObject obj in win32ComputerSystem.Get())
		{
			if (obj["Model"].ToString().ToLower().Contains("virtual"))
			{
				// VM found
				return true;
			}
		}

		return false;
	}
}
