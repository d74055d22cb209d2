/*
 * An interactive logon that builds the user's configuration from the network server's group
 * settings. Its static constructor registers the class with the interactive logon factory when the
 * type is first used. Initialize gives the resource manager to the shared network provider and
 * takes its server. It resets the server first when the configuration being built has
 * Application/IsNetworkAdvanced set to true. SetCurrentUserData replaces the target's content with
 * the current group's network or local configuration. It then chooses the Windows Installer
 * command and writes back the user name, password and group ID.
 */
using System.Windows.Forms;
using static GalnoRix.NetWorkProvider;
using SecurityManagerIntf;
using ShineOn.Rtl;

namespace GalnoRix
{
	public class TBasicNetworkInteractiveLogon : TInteractiveLogon
	{
		static TBasicNetworkInteractiveLogon()
		{
			TraceLog.DeepTrace("BasicNetworkInteractiveLogon.pas", "Initialization starts");
			InteractiveLogonFactory.THEInteractiveLogonFactory().RegisterClass(typeof(TBasicNetworkInteractiveLogon));
			TraceLog.DeepTrace("BasicNetworkInteractiveLogon.pas", "Initialization ends");
		}

		public override void Initialize(ICCHConfiguration aUnderConstructionConfiguration, ICCHResMan aRessourceManager, eLanguage aLanguage)
		{
			base.Initialize(aUnderConstructionConfiguration, aRessourceManager, aLanguage);
			NetWorkProvider.THENetworkProvider.SetResMan(aRessourceManager);
			if (aUnderConstructionConfiguration.AsBoolean("Application", "IsNetworkAdvanced", false))
			{
				THENetworkProvider.ResetServer();
				FServer = null;
			}
			FServer = THENetworkProvider.GetServer();
		}

		public override void SetCurrentUserData(ICCHBasicSecurity aConf, enumFileType aFileType)
		{
			int CurrentGroupID;
			IGroup CurrentGroup;
			ICCHConfiguration ACConfiguration;
			ICCHSecurConfiguration ACSecurConfigurationHelper;
			string OldValue, Value;
			string OldMSICommand = string.Empty;
			string NewMSICommand;
			bool ServerOk;
			string InstallPropertyStr = string.Empty;
			string LocalProfilAllowedStr = string.Empty;

			// Read before the list is emptied below, so the previous command survives as
			// WindowsInstallerCommandOld.
			aConf.GetData("User", "WindowsInstallerCommand", ref OldMSICommand);
			ServerOk = FServer != null;
			if (ServerOk)
			{
				// Get user group: default group if given user name is not found.
				CurrentGroupID = FServer.Context().GetGroup();
				// Locate positions the Groups cursor, so CurrentItem returns that group.
				if (FServer.Groups().Locate(CurrentGroupID))
				{
					CurrentGroup = (IGroup)FServer.Groups().CurrentItem();
					if (CurrentGroup != null)
					{
						if (aFileType == enumFileType.ftNetworkData)
						{
							ACConfiguration = CurrentGroup.Configuration();
						}
						else
						{
							ACConfiguration = CurrentGroup.LocalConfiguration();
						}
						ACSecurConfigurationHelper = (ICCHSecurConfiguration)ACConfiguration;
						// Some parameters are from the active configuration
						Value = CurrentGroupID.ToString();
						OldValue = Value;
						aConf.GetData("User", "Group", ref OldValue);

						// Reset of all the others parameters
						aConf.PropertyList.Empty();
						((ICCHSecurConfigurationHelper)ACSecurConfigurationHelper).ApplyChangeTo((ICCHOrganizedSecurity)aConf);
						InstallPropertyStr = ACSecurConfigurationHelper.AsString("Application", "IsNetworkAdvanced", "");
					}
				}
			}
			else
			{
				// Without a server, the group is -1 and the install property is "1", so the
				// command depends only on AllowLocalProfil.
				CurrentGroupID = -1;
				InstallPropertyStr = "1";
			}

			// Read after the group's settings are applied, using the section name "user" as
			// written.
			aConf.GetData("user", "AllowLocalProfil", ref LocalProfilAllowedStr);

			// Import the new user information into the result configuration
			if ((InstallPropertyStr == "1") && (LocalProfilAllowedStr == "1"))
			{
				NewMSICommand = "ADDLOCAL=ALL";
			}
			else
			{
				NewMSICommand = "ADDSOURCE=ALL";
			}

			TraceLog.Trace("TBasicNetworkInteractiveLogon.SetCurrentUserData", "NewMSICommand=%s OldMSICommand=%s", NewMSICommand, OldMSICommand);

			aConf.SetData("User", "WindowsInstallerCommand", NewMSICommand);
			aConf.SetData("User", "WindowsInstallerCommandOld", OldMSICommand);
			ACSecurConfigurationHelper = null;
			ACConfiguration = null;

			// Written after the reset, so these three entries always come from this logon.
			aConf.SetData("User", "Name", FUserName);
			aConf.SetData("User", "Password", FPassword);
			aConf.SetData("User", "Group", CurrentGroupID.ToString());
		}
	}
}
