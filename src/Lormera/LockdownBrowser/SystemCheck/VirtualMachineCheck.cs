/*
 * Reports whether the machine looks virtual by testing if any Win32_ComputerSystem Model text
 * contains "virtual", ignoring case.
 */
namespace Lormera.LockdownBrowser.SystemCheck;

using System.Management;

public static class VirtualMachineCheck
{
	public static bool IsRunningInVM()
	{
		using var win32ComputerSystem = new ManagementObjectSearcher("Select * from Win32_ComputerSystem");
		using var computerSystems = win32ComputerSystem.Get();
		foreach (ManagementObject obj in computerSystems)
		{
			// Lower-casing lets a model such as "Virtual Machine" match.
			if (obj["Model"].ToString().ToLower().Contains("virtual"))
			{
				// VM found
				return true;
			}
		}

		return false;
	}
}
