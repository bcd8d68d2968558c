/*
 * Turns off the Windows speech voice-activation preference in the registry while security is
 * active, then turns it back on afterwards, but only if this instance was the one that turned it
 * off. StartVoiceActivationSecurity must run before StopVoiceActivationSecurity on the same
 * object, because the shared flag carries that knowledge between them.
 */
namespace Lormera.LockdownBrowser.Security;

using System;
using Helpers;
using Microsoft.Win32;

public class VoiceSettingsSecurity
{
	private const string KeyPath = @"Software\Microsoft\Speech_OneCore\Preferences";
	private const string VoiceActivationOnKey = "VoiceActivationOn";
	private const string EnabledValue = "1";

	/// <summary>
	/// Set only when Start actually changed the value, so Stop never turns on a setting the user
	/// already had off.
	/// </summary>
	private bool _wasVoiceActivationDisabled;

	public void StartVoiceActivationSecurity()
	{
		try
		{
			using var key = RegistryHelper.GetRegistryKey(KeyPath);

			// Only disable the setting if it is enabled to reduce the risk of adjusting another setting by accident.
			if (key != null && RegistryHelper.GetKeyValue(key, VoiceActivationOnKey) == EnabledValue)
			{
				RegistryHelper.SetKeyValue(key, VoiceActivationOnKey, 0);
				_wasVoiceActivationDisabled = true;
			}
		}
		catch (Exception e)
		{
			// Failures are only logged; the flag stays false, so a later Stop leaves the registry
			// untouched.
			Console.WriteLine($"Exception: {e}");
		}
	}

	public void StopVoiceActivationSecurity()
	{
		try
		{
			if (_wasVoiceActivationDisabled)
			{
				using var key = RegistryHelper.GetRegistryKey(KeyPath);
				if (key != null)
				{
					// Convert.ToInt32 turns the string constant "1" into the integer 1, restoring
					// the same value Start found.
					RegistryHelper.SetKeyValue(key, VoiceActivationOnKey, Convert.ToInt32(EnabledValue));
				}
			}
		}
		catch (Exception e)
		{
			Console.WriteLine($"Exception: {e}");
		}
	}
}
