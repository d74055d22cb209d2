/*
 * Declares one user account: name, group number, first and last names, email and password. It also
 * has flags for forced or blocked password change, expiry, disabled and locked-out state.
 * SetLockedOut takes a DateTime and returns a bool. GetLockedOutToDateTime and
 * GetRemainingLockOutMinutes read lockout back.
 */
using System;

namespace GalnoRix
{
    public interface IUser : IServerSingleItem
    {
    	String GetName();
		int GetGroup();
		String GetFisrt_Name();
		String GetLast_Name();
		String GetEmail();
		String GetPassword();
		Boolean GetChangePasswordAtNextLogon();
		Boolean GetCannotChangePassword();
        Boolean GetPasswordExpired();
		Boolean GetDisabled();
		Boolean GetLockedOut();
        int GetRemainingLockOutMinutes();
        DateTime GetPasswordChangedAt();
        DateTime GetLockedOutToDateTime();

        void SetName(String aValue);
		void SetGroup(int aValue);
		void SetFirst_Name(String aValue);
		void SetLast_Name(String aValue);
		void SetEmail(String aValue);
		void SetPassword(String aValue);
		void SetChangePasswordAtNextLogon(Boolean aValue);
		void SetCannotChangePassword(Boolean aValue);
		void SetDisabled(Boolean aValue);
		Boolean SetLockedOut(DateTime aValue);
		void SetPasswordChangedAt(DateTime aValue);
    }
}
