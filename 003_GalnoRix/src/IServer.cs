/*
 * Declares one server record with a getter and setter for each stored value. These cover its name,
 * connection and language defaults, password and lockout policy numbers, and installer package
 * data. They also cover impersonation credentials, the activation key and version numbers. The
 * record reaches its IGroups, its IUsers and the current IUser context. It validates accounts,
 * changes passwords and manages a lock file on disk.
 */
using System;
using System.IO;

namespace GalnoRix
{
    public interface IServer : IServerSingleItem, IDisposable
    {
        String GetName();
        Boolean GetAcceptConnection();
        eLanguage GetDefaultLanguage();
        int GetMinPasswordLength();
        int GetMaxPasswordAge();
        int GetAccountThreshold();
        int GetAccountLockoutDuration();
        int GetAdminAccountLockoutDuration();
        String GetPath();
        String GetMSI();
        Boolean GetConnected();
        String GetCurrentAccount();
        Boolean GetAllowSavePassword();
        String GetImpersonateUserName();
        String GetImpersonateDomain();
        String GetImpersonatePassword();
        String GetActivationKey();
        int GetVersionMajor();
        int GetVersionMinor();
        int GetVersionString();

        void SetName(String aValue);
        void SetAcceptConnection(Boolean aValue);
        void SetDefaultLanguage(eLanguage aValue);
        void SetMinPasswordLength(int aValue);
        void SetMaxPasswordAge(int aValue);
        void SetAccountThreshold(int aValue);
        void SetAccountLockoutDuration(int aValue);
        void SetAdminAccountLockoutDuration(int aValue);
        void SetConnected(Boolean Value);
        void SetCurrentAccount(String Value);
        void SetAllowSavePassword(Boolean Value);
        void SetImpersonateUserName(String Value);
        void SetImpersonateDomain(String Value);
        void SetImpersonatePassword(String Value);
        void SetActivationKey(String value);
        void Reset();

        void SetVersionMajor(int aValue);
        void SetVersionMinor(int aValue);
        void SetVersionString(int aValue);

        void ExecuteSQLNewServer(String aResource, String aDatabaseName);

        void ResetGroupsConfigurations();
        IGroups Groups();
        IUsers Users();
        IUser Context();

        /// <summary>
        /// aGroup is passed by ref, so the caller gets a group number back. MSICommand and
        /// AllowLocalProfil take the same kind of int group.
        /// </summary>
        enumAccountError ValidateAccount(String Account, String aPassword, ref int aGroup, bool aFromConvert);
        String MSICommand(int aGroup);
        String MSIVersion();
        enumAccountError ChangePassword(String aUser, String aOldPassword, String aNewPassword);

        /// <summary>
        ///     Lock out specified user account. 
        ///     Grab the lock for as long as we needed and then release.
        /// </summary>
        bool LockOut(String account);

        /// <summary>
        ///     Check if specified group in parameter is allow to 
        ///     use local profil or not
        /// </summary>
        Boolean AllowLocalProfil(int aGroup);
        void CleanNetworkConfiguration();
        void CreateLockFile();
        /// <summary>
        /// The returned FileStream is the value to pass to CloseExclusiveLockFile once the
        /// exclusive work ends.
        /// </summary>
        FileStream OpenExclusiveLockFile();
        void CloseExclusiveLockFile(FileStream fileStream);
    }
}
