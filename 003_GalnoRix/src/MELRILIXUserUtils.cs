/*
 * Decides whether the program is running for an inside user on the inside network.
 * Am_I_InsideMELRILIX requires both a registry flag and a resolvable server name. IsMELRILIXUser
 * reads a value under the current user's registry hive and accepts only "Y". IsInsideMELRILIX
 * reads a server name from the resource manager and treats a successful DNS lookup as being
 * inside.
 */
using System.Net;

namespace GalnoRix
{
	public static class MELRILIXUserUtils
	{
		private static string MELRILIX_USER_KEY_PATH = @"HKEY_CURRENT_USER\Software\MELRILIX\ACCESS";
		private static string MELRILIX_USER_KEYNAME = "TRYACCESSCCH";
		private static string REGISTRY_KEY_PROBLEM = "ERROR_ACCESSING_OR_LOCATING_KEY";

		private static string RESMAN_SERVER_PATH = @"Unlock\InsideMELRILIX\ServerName";
		private static string DESIRED_DOMAIN_NAME = "NA";

		public static bool Am_I_InsideMELRILIX(ICCHResMan aResMan)
		{
			bool Am_I_Inside_result = false;

			if (!Am_I_Inside_result)
			{
				// Because && short-circuits, the DNS lookup runs only when the registry flag is
				// "Y".
				Am_I_Inside_result = IsMELRILIXUser() && IsInsideMELRILIX(aResMan);
			}
			return Am_I_Inside_result;
		}

		public static bool IsMELRILIXUser()
		{
			bool IsMELRILIXUser_result = false;
			
				// GetValue returns null when the key is missing and the supplied default when only
				// the value is missing. Both cases give false.
				string value = (string)Microsoft.Win32.Registry.GetValue(MELRILIX_USER_KEY_PATH, MELRILIX_USER_KEYNAME, REGISTRY_KEY_PROBLEM);
			if ((value != null) && !(value == REGISTRY_KEY_PROBLEM))
				{
				if (value == "Y")
				{
					IsMELRILIXUser_result = true;
				}
			}
			return IsMELRILIXUser_result;
		}

		public static bool IsInsideMELRILIX(ICCHResMan aResMan)
		{
			bool IsInsideMELRILIX_result = false;
			// An empty or null server name skips the lookup and gives false.
			string serverName = aResMan.GetString(RESMAN_SERVER_PATH);
			if (!string.IsNullOrEmpty(serverName))
			{
				try
				{
					IPHostEntry IPHostEntryv;
					// Any lookup exception, such as an unknown host, is swallowed and leaves the
					// result false.
					IPHostEntryv = System.Net.Dns.GetHostEntry(serverName);
					
					IsInsideMELRILIX_result = (IPHostEntryv != null);
				}
				catch
				{
					//Can not reach this unit
				}
			}
			return IsInsideMELRILIX_result;
		}

		public static bool CanGenerateKey(ICCHResMan aResMan, ICCHConfiguration aConf,
			string aConfigSection = "General", string aConfigKey = "ComputerNameUser")
		{
			bool CanGenerateKey_result = false;
			return CanGenerateKey_result;
		}


	}
}
