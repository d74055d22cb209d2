/*
 * Wraps single configuration writes in two styles. Each UserConfig method creates a
 * TCCHConfigurationUserAccess, which switches the configuration to user level, makes one call
 * through its Config, and then calls Dispose to restore the previous level. Each AppSysConfig
 * method writes at whatever level the configuration is currently at, then sets the level back to
 * the value it read beforehand. Both styles cast aConfig to ICCHSecurConfiguration, so a
 * configuration that does not implement it fails with an InvalidCastException.
 */
using System;
using ShineOn.Rtl;

namespace GalnoRix
{
	// Auxiliary class boundling user only access, and giving shorter name to call all methods

	public class ConfigurationUserAccessUtils
	{
		/// <summary>
		/// If the setter throws, Dispose is not reached. The configuration then stays at user level
		/// until the access object's finalizer restores it.
		/// </summary>
		public static void UserConfigSetStrings(ICCHConfiguration aConfig, string ASection, string AKey, TStrings AValue, string aDelimitator)
		{
			ICCHConfigurationUserAccess ConfigurationAccess = new TCCHConfigurationUserAccess(aConfig);
			ConfigurationAccess.Config.SetStrings(ASection, AKey, AValue, aDelimitator);
			ConfigurationAccess.Dispose();
		}
	   
		public static void UserConfigSetString(ICCHConfiguration aConfig, string ASection, string AKey, string AValue)
		{
			ICCHConfigurationUserAccess ConfigurationAccess = new TCCHConfigurationUserAccess(aConfig);
			ConfigurationAccess.Config.SetString(ASection, AKey, AValue);
			ConfigurationAccess.Dispose();
		}

		public static void UserConfigSetEncryptedString(ICCHConfiguration aConfig, string ASection, string AKey, string AValue)
		{
			ICCHConfigurationUserAccess ConfigurationAccess = new TCCHConfigurationUserAccess(aConfig);
			ConfigurationAccess.Config.SetEncryptedString(ASection, AKey, AValue);
			ConfigurationAccess.Dispose();
		}

		public static void UserConfigSetBoolean(ICCHConfiguration aConfig, string ASection, string AKey, bool AValue)
		{
			ICCHConfigurationUserAccess ConfigurationAccess = new TCCHConfigurationUserAccess(aConfig);
			ConfigurationAccess.Config.SetBoolean(ASection, AKey, AValue);
			ConfigurationAccess.Dispose();
		}

		public static void UserConfigSetInteger(ICCHConfiguration aConfig, string ASection, string AKey, int AValue)
		{
			ICCHConfigurationUserAccess ConfigurationAccess = new TCCHConfigurationUserAccess(aConfig);
			ConfigurationAccess.Config.SetInteger(ASection, AKey, AValue);
			ConfigurationAccess.Dispose();
		}

		/// <summary>
		/// Removal also happens at user level, so it acts on the user-level data rather than the
		/// current level.
		/// </summary>
		public static void UserConfigRemoveKey(ICCHConfiguration aConfig, string ASection, string AKey)
		{
			ICCHConfigurationUserAccess ConfigurationAccess = new TCCHConfigurationUserAccess(aConfig);

			ConfigurationAccess.Config.RemoveKey(ASection, AKey);
			ConfigurationAccess.Dispose();
		}

		/// <summary>
		/// The level is read before RemoveKey and reapplied after it, so the caller finds the
		/// configuration at the same level afterwards. If RemoveKey throws, the level is not
		/// reapplied.
		/// </summary>
		public static void AppSysConfigRemoveKey(ICCHConfiguration aConfig, string ASection, string AKey)
		{
			enumLevelType OldLevel = ((ICCHSecurConfiguration)aConfig).GetLevelType();
			aConfig.RemoveKey(ASection, AKey);
			((ICCHSecurConfiguration)aConfig).SetLevelType(OldLevel);
		}

		/// <summary>
		/// Same pattern as AppSysConfigRemoveKey, applied to a string value.
		/// </summary>
		public static void AppSysConfigSetString(ICCHConfiguration aConfig, string ASection, string AKey, string AValue)
		{
			enumLevelType OldLevel = ((ICCHSecurConfiguration)aConfig).GetLevelType();
			aConfig.SetString(ASection, AKey, AValue);
			((ICCHSecurConfiguration)aConfig).SetLevelType(OldLevel);
		}

		/// <summary>
		/// Same pattern, applied to an integer value.
		/// </summary>
		public static void AppSysConfigSetInteger(ICCHConfiguration aConfig, string ASection, string AKey, int AValue)
		{
			enumLevelType OldLevel = ((ICCHSecurConfiguration)aConfig).GetLevelType();
			aConfig.SetInteger(ASection, AKey, AValue);
			((ICCHSecurConfiguration)aConfig).SetLevelType(OldLevel);
		}

		/// <summary>
		/// Same pattern, applied to a DateTime value.
		/// </summary>
		public static void AppSysConfigSetDateTime(ICCHConfiguration aConfig, string ASection, string AKey, DateTime AValue)
		{
			enumLevelType OldLevel = ((ICCHSecurConfiguration)aConfig).GetLevelType();
			aConfig.SetDateTime(ASection, AKey, AValue);
			((ICCHSecurConfiguration)aConfig).SetLevelType(OldLevel);
		}
	}
}
