namespace Lormera.LockdownBrowser.Security;

using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

public class DesktopUtils
{
	public delegate bool EnumDesktopWindowsDelegate(IntPtr hWnd, int lParam);

	[DllImport("user32.dll")]
	private static extern bool EnumDesktopWindows(IntPtr hDesktop, EnumDesktopWindowsDelegate lpfn, IntPtr lParam);

	[DllImport("user32.dll")]
	private static extern bool IsWindowVisible(IntPtr hWnd);

	[DllImport("user32.dll")]
	private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

	/// <summary>
	/// Calls back for each top-level window of the current desktop until the callback returns
	/// false.
	/// </summary>
	public bool EnumDesktopWindows(EnumDesktopWindowsDelegate callback)
	{
		return EnumDesktopWindows(IntPtr.Zero, callback, IntPtr.Zero);
	}

	public bool WindowIsVisible(IntPtr hWnd)
	{
		return IsWindowVisible(hWnd);
	}

	/// <summary>
	/// The file name of the window's process, or empty text when it cannot be read.
	/// </summary>
	public string GetExeName(IntPtr hWnd)
	{
		GetWindowThreadProcessId(hWnd, out var processId);
		try
		{
			using var process = Process.GetProcessById((int)processId);
			return Path.GetFileName(process.MainModule.FileName);
		}
		catch (Exception)
		{
			return "";
		}
	}
}
