/*
 * Network logon that always uses the standard shared account named in the resources. Initialize
 * makes sure the server holds that account's group and user, creating either when missing on a
 * writable server, and Execute then logs on with those stored credentials.
 */
namespace GalnoRix
{
	using System.Diagnostics;
	using Rct3e;

  public  class TNetworkStandardInteractiveLogon : TNetworkInteractiveLogon
	{
		/// <summary>
		/// Runs once, before the type is first used, registering this class with the interactive
		/// logon factory.
		/// </summary>
		static TNetworkStandardInteractiveLogon() 
		{
			TraceLog.DeepTrace("NetworkStandardInteractiveLogon.pas", "Initialization starts");
			InteractiveLogonFactory.THEInteractiveLogonFactory().RegisterClass(typeof(TNetworkStandardInteractiveLogon));
			TraceLog.DeepTrace("NetworkStandardInteractiveLogon.pas", "Initialization ends");
			return;
		}

    /// <summary>
    /// Forces the profile to network in the caller's variable and in this instance before Logon,
    /// then returns the standard credentials through the ref parameters whatever the result.
    /// </summary>
    public override enumAccountValidation Execute(ref enumProfileType aProfileType , ref string aUserName , ref string aPassword)
		{
			aProfileType = enumProfileType.pNetwork;
			this.Profil = enumProfileType.pNetwork;
			enumAccountValidation Result = this.Logon();
			aUserName = this.FUserName;
			aPassword = this.FPassword;
			return Result;
		}
    
    public override void Initialize(ICCHConfiguration aUnderConstructionConfiguration, ICCHResMan aRessourceManager, eLanguage aLanguage)
		{ IGroup CurrentGroup;
			IUser CurrentUser;
            // Server and ResMan are read only after base initialization.
            base.Initialize(aUnderConstructionConfiguration, aRessourceManager, aLanguage);
			if(this.Server == null)
			{
				TraceLog.Trace("TNetworkStandardInteractiveLogon.Initialize", "Server not assigned = Map drive not found");
				throw new ENetworkServerNotFoundException();
			}
			this.FUserName = this.ResMan.GetString("Application\\Network\\Standard\\USER_NAME");
			this.FPassword = this.ResMan.GetString("Application\\Network\\Standard\\PASSWORD");
			string GroupName = this.ResMan.GetString("Application\\Network\\Standard\\GROUP");
			// -1 remains the group ID when the server is read-only or the group still cannot be
			// found.
			this.FGroupMembership = -1;
			if(!this.Server.__ReadOnly())
			{
				if(!this.Server.Groups().LocateByName(GroupName))
				{
					this.Server.Groups().Insert();
					CurrentGroup = (IGroup)(this.Server.Groups().CurrentItem());
					CurrentGroup.Edit();
					CurrentGroup.SetDisplayName(GroupName);
					CurrentGroup.SetLocalProfil(true);
					CurrentGroup.SetLevel(eGroupCredential.gcUser);
					CurrentGroup.Post();
				}
				// Looked up again after a possible insert so the ID comes from the stored group.
				if(this.Server.Groups().LocateByName(GroupName))
				{
					this.FGroupMembership = ((IGroup)(this.Server.Groups().CurrentItem())) . GetID();
				}
				// The user is created only when missing; an existing user keeps its group and
				// password.
				if(!this.Server.Users().Locate(this.FUserName))
				{
					this.Server.Users().Insert();
					CurrentUser = (IUser)(this.Server.Users().CurrentItem());
					CurrentUser.Edit();
					CurrentUser.SetCannotChangePassword(true);
					CurrentUser.SetChangePasswordAtNextLogon(false);
					CurrentUser.SetDisabled(false);
					CurrentUser.SetGroup(this.FGroupMembership);
					CurrentUser.SetLockedOut(System.DateTime.FromOADate(0d));
					CurrentUser.SetName(this.FUserName);
					CurrentUser.SetPassword(this.FPassword);
					CurrentUser.SetFirst_Name(this.FUserName);
					CurrentUser.SetLast_Name(this.FUserName);
					CurrentUser.Post();
				}
			}
		}
	}
}
