/*
 * Builds an application configuration by running a connection manager, and reports the outcome as
 * an integer code. The code is 0 on success, 1 when no resource manager is given, and otherwise
 * the manager's last error. The shorter overloads fill in an empty user name and password and
 * forward to the full overload, which stores the credentials before the manager runs.
 * GetErrorDescription turns such a code, read as an enumAccountValidation, into an English message
 * from the resource manager. GetConfigurationByNameSpace follows the same flow for a named
 * namespace and profile type, which defaults to pNetwork.
 */
using System;
using MelrilixNative;
using GalnoRix.Classes;
using static GalnoRix.NetWorkProvider;
using ShineOn.Rtl;
using SecurityManagerIntf;

namespace GalnoRix
{
	public class ApplicationDataAPI
	{
		public static int GetApplicationConfiguration(out ICCHConfiguration Configuration, enumSecurityModeManager aModeManager, ICCHResMan ResMan, ICCHUnlockCodeAccessor aUnlockCodeAccessor, string UserName, string Password)
		{
			TraceLog.DeepTrace("GetApplicationConfiguration", "Starts getting application configuration");
			// The credentials are stored first, even when ResMan is null and nothing else runs.
			TNetworkAdvanceSilentInteractiveLogon.SetUserAccount(UserName, Password);
			// Stays 1 when ResMan is null. A successful Execute sets it to 0.
			int GetApplicationConfiguration_result = 1;
			// An out parameter must be assigned on every path. It stays null unless the manager
			// succeeds or already holds a configuration when an exception is raised.
			Configuration = null;
			if (ResMan != null)
			{
				TraceLog.DeepTrace("GetApplicationConfiguration", "Before creating connection manager");
				TConnectionManager Manager = new TConnectionManager(aModeManager, ResMan);
				// Assigned before Execute, the only call made on the manager after this.
				Manager.UnlockCodeAccessor = aUnlockCodeAccessor;
				TraceLog.DeepTrace("GetApplicationConfiguration", "Before executing connection manager");
				try
				{
					if (Manager.Execute())
					{
						Configuration = Manager.Configuration;
						TraceLog.DeepTrace("GetApplicationConfiguration", "Before freeing connection manager (1)");
						GetApplicationConfiguration_result = 0;
					}
					else
					{
						// The manager's error is cast to int. Values that match an
						// enumAccountValidation member can be turned into text by
						// GetErrorDescription.
						GetApplicationConfiguration_result = (int)Manager.GetLastError();
						TraceLog.DeepTrace("GetApplicationConfiguration", "Before freeing connection manager (2)");
					}
				}
				catch (Exception e)
				{
					// Because Configuration is an out parameter, anything assigned here is visible
					// to the caller even though the exception keeps propagating.
					if (Manager.Configuration != null)
					{
						Configuration = Manager.Configuration;
					}
					throw e;
				}
			}
			TraceLog.DeepTrace("GetApplicationConfiguration", "Ends getting application configuration");
			return GetApplicationConfiguration_result;
		}

		public static int GetApplicationConfiguration(out ICCHConfiguration Configuration, enumSecurityModeManager aModeManager, ICCHResMan ResMan, ICCHUnlockCodeAccessor aUnlockCodeAccessor)
		{
			// Passes an empty user name, and the five-argument overload then adds an empty
			// password.
			return GetApplicationConfiguration(out Configuration, aModeManager, ResMan, aUnlockCodeAccessor, "");
		}

		public static int GetApplicationConfiguration(out ICCHConfiguration Configuration, enumSecurityModeManager aModeManager, ICCHResMan ResMan, ICCHUnlockCodeAccessor aUnlockCodeAccessor, string UserName)
		{
			return GetApplicationConfiguration(out Configuration, aModeManager, ResMan, aUnlockCodeAccessor, UserName, "");
		}

		public static string GetErrorDescription(int ErrorNumber, ICCHResMan ResMan)
		{
			string GetErrorDescription_result = string.Empty;
			enumAccountValidation AccountValidation;

			// The language is fixed, so every resource key starts with the English resource name.
			eLanguage Language = eLanguage.lEnglish;

			try
			{
				// An int-to-enum cast accepts any value. Numbers with no matching case reach the
				// default branch below, which throws.
				AccountValidation = (enumAccountValidation)ErrorNumber;
			}
			catch
			{
				throw new EErrorDescriptionNotDefined();
			}

			// The base key is "<language>\LoginManager\LoginScreenError\", and a two-digit suffix
			// is appended to it. For example, avPasswordError looks up "...LoginScreenError\03".
			string ResourceKey = MELRILIXTypes.LangResNameToStr(Language) + "\\" + "LoginManager" + "\\" + "LoginScreenError" + "\\";
			switch (AccountValidation)
			{
				// Success has no message, so the method returns an empty string.
				case enumAccountValidation.avOK:

					break;
				case enumAccountValidation.avPasswordError:
					GetErrorDescription_result = ResMan.GetString(ResourceKey + "03");
					break;
				case enumAccountValidation.avAccountError:
					GetErrorDescription_result = ResMan.GetString(ResourceKey + "04");
					break;
				case enumAccountValidation.avNetPasswordError:
					GetErrorDescription_result = ResMan.GetString(ResourceKey + "01");
					break;
				case enumAccountValidation.avNetAccountError:
					GetErrorDescription_result = ResMan.GetString(ResourceKey + "02");
					break;
				case enumAccountValidation.avAccountNotUsable:
					GetErrorDescription_result = ResMan.GetString(ResourceKey + "05");
					break;
				case enumAccountValidation.avAccountOwner:
					GetErrorDescription_result = ResMan.GetString(ResourceKey + "06");
					break;
				case enumAccountValidation.avCannotChangePassword:
					GetErrorDescription_result = ResMan.GetString(ResourceKey + "10");
					break;
				case enumAccountValidation.avUnderEdit:
					GetErrorDescription_result = ResMan.GetString(ResourceKey + "14");
					break;
				case enumAccountValidation.avDisabled:
					GetErrorDescription_result = ResMan.GetString(ResourceKey + "11");
					break;
				// Any other value, including numbers outside the enum, throws
				// EErrorDescriptionNotDefined.
				default:
					throw new EErrorDescriptionNotDefined();
			}
			return GetErrorDescription_result;

		}

		/// <summary>
		/// Uses the same flow as GetApplicationConfiguration, but it sets no credentials or unlock
		/// accessor and has no catch. If Execute throws, Configuration stays null.
		/// </summary>
		public static int GetConfigurationByNameSpace(out ICCHConfiguration Configuration, string aNameSpace, ICCHResMan ResMan, enumProfileType aProfilType)
		{
			TraceLog.DeepTrace("GetApplicationConfiguration", "Starts getting application configuration 2");

			int GetConfigurationByNameSpace_result = 1;
			Configuration = null;
			if (ResMan != null)
			{
				TraceLog.DeepTrace("GetApplicationConfiguration", "Before creating connection manager 2");
				TCCHConnectionManagerBase Manager = new TCCHConnectionManagerBase(aNameSpace, ResMan, aProfilType, true);
				TraceLog.DeepTrace("GetApplicationConfiguration", "Before executing connection manager 2");
				if (Manager.Execute())
				{
					Configuration = Manager.Configuration;
					TraceLog.DeepTrace("GetApplicationConfiguration", "Before freeing connection manager (1) 2");
					GetConfigurationByNameSpace_result = 0;
				}
				else
				{
					GetConfigurationByNameSpace_result = (int)Manager.GetLastError();
					TraceLog.DeepTrace("GetApplicationConfiguration", "Before freeing connection manager (2) 2");
				}
			}

			TraceLog.DeepTrace("GetApplicationConfiguration", "Ends getting application configuration 2");
			return GetConfigurationByNameSpace_result;
		}

		public static int GetConfigurationByNameSpace(out ICCHConfiguration Configuration, string aNameSpace, ICCHResMan ResMan)
		{
			// The profile type defaults to pNetwork.
			return GetConfigurationByNameSpace(out Configuration, aNameSpace, ResMan, enumProfileType.pNetwork);
		}
	}
}
