using System;
using System.Collections.Generic;

namespace GalnoRix
{
    /// <summary>The edition flags of the installed product.</summary>
    public interface ICCHProductVersion
    {
        bool IsDemo { get; }
        bool IsEducative { get; }
        bool IsNetwork { get; }
        bool IsNetworkRegular { get; }
        bool IsNetworkAdvanced { get; }
        bool IsEFileGovernment { get; }
        int ProductType { get; }
        bool IsCOMAvailable { get; }
    }

    /// <summary>Product attributes by category.</summary>
    public interface ICCHProductInfo
    {
        int GetProductAttribute(int Category);
        bool isAvailableForCurrentApp(int aBitmapVal);
    }

    /// <summary>The unlock-code manager of an application.</summary>
    public interface ICCHUnlockCodeMgr : ICCHUnlockCodeBasic
    {
    }

    /// <summary>The state of a table of the server database.</summary>
    public enum ETableState
    {
        dsInactive,
        dsBrowse,
        dsEdit,
        dsInsert
    }

    /// <summary>How Locate compares values.</summary>
    public enum ETLocateOption
    {
        loCaseInsensitive,
        loPartialKey
    }

    /// <summary>Reports a failed assertion.</summary>
    public delegate void AssertErrorHandlerDelegate(string aMessage, string aFileName, int aLineNumber, object aErrorAddress);

    /// <summary>
    /// Base of the interactive logons: keeps what Initialize receives and validates the user
    /// name and password of Execute through the connection helper.
    /// </summary>
    public abstract class TInteractiveLogon : IInteractiveLogon
    {
        protected IServer FServer = null;
        protected string FUserName = string.Empty;
        protected string FPassword = string.Empty;
        protected int FGroupMembership = -1;

        public ICCHConfiguration Config { get; private set; }
        public ICCHResMan ResMan { get; private set; }
        public eLanguage Language { get; private set; }
        public enumProfileType Profil { get; set; }
        public IServer Server => FServer;

        public virtual void Initialize(ICCHConfiguration aUnderConstructionConfiguration, ICCHResMan aRessourceManager, eLanguage aLanguage)
        {
            Config = aUnderConstructionConfiguration;
            ResMan = aRessourceManager;
            Language = aLanguage;
        }

        public virtual enumAccountValidation Execute(ref enumProfileType aProfileType, ref string aUserName, ref string aPassword)
        {
            Profil = aProfileType;
            FUserName = aUserName;
            FPassword = aPassword;
            return Logon();
        }

        public virtual void SetCommonAllUserData(ICCHBasicSecurity aConf)
        {
        }

        public virtual void SetCurrentUserData(ICCHBasicSecurity aConf, enumFileType aFileType)
        {
        }

        /// <summary>Validates FUserName and FPassword for Profil; a network logon needs a server.</summary>
        protected enumAccountValidation Logon()
        {
            if (Profil == enumProfileType.pNetwork && FServer == null)
                return enumAccountValidation.avNOServer;
            var helper = new TNetworkConnectionHelper(Config, FServer) { __Namespace = ResMan?.GetString("VersionConstant\\DIRECTORY_NAME_SPACE") };
            enumAccountValidation result = helper.Validate(FUserName, FPassword, Profil);
            if (result == enumAccountValidation.avOK || result == enumAccountValidation.avOKPasswordChange)
                FGroupMembership = helper.FGroup;
            return result;
        }
    }

    /// <summary>The logon classes, registered by their static constructors.</summary>
    public class InteractiveLogonFactory
    {
        private static readonly InteractiveLogonFactory Instance = new InteractiveLogonFactory();
        private readonly List<Type> FClasses = new List<Type>();

        public static InteractiveLogonFactory THEInteractiveLogonFactory()
        {
            return Instance;
        }

        public void RegisterClass(Type aClass)
        {
            lock (FClasses)
            {
                if (!FClasses.Contains(aClass)) FClasses.Add(aClass);
            }
        }
    }
}
