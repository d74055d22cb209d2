/*
 * Exposes one user row of a shared query through IUser, reading its fields at FBookMark, the
 * bookmark of that row. Most getters move only when the cursor is elsewhere, saving its position
 * in FOldBookMark and restoring it after the read. GetLockedOut, GetPasswordExpired and the
 * lock-date read in GetRemainingLockOutMinutes move every time. Setters write to whatever row is
 * current and never move, so the table must already sit on this user's row. Lockout and password
 * expiry combine the row's dates with durations read from the server and the owner group's level.
 */
using System;


namespace GalnoRix
{
 public class TUser : TServerSingleItem, IUser
  {
    protected string FName = String.Empty;
    protected Int32 FGroup = 0;
    protected string FFisrt_Name = String.Empty;
    protected string FLast_Name = String.Empty;
    protected string FEmail = String.Empty;
    protected string FPassword = String.Empty;
    protected Boolean FChangePasswordAtNextLogon = false;
    protected Boolean FCannotChangePassword = false;
    protected Boolean FPasswordExpired = false;
    protected Boolean FDisabled = false;
    protected Boolean FLockedOut = false;

    public TUser(IServer aOwner, string aDatabaseName, TDBISAMQuery aTable)
      : base(aOwner, aDatabaseName, aTable)
    {

    }
#region "Boolean Methods"
    public  Boolean GetCannotChangePassword()
    {
      Boolean HResult = true;
      // When the cursor is elsewhere, the read is wrapped in a move to this user's row and back;
      // the plain getters below repeat this pattern.
      if (Table.Bookmark != FBookMark)
      {
          FOldBookMark = Table.Bookmark;
          Table.Bookmark =  FBookMark;
          HResult =Table.FieldByName("CannotChangePassword").AsBoolean;
          Table.Bookmark = FOldBookMark;
      }
      else
      {
          HResult = Table.FieldByName("CannotChangePassword").AsBoolean;
          
      }

      return HResult;
    }

    public Boolean GetChangePasswordAtNextLogon()
    {
      Boolean HResult = false;
      if (Table.Bookmark != FBookMark)
      {
          FOldBookMark = Table.Bookmark;
          Table.Bookmark = FBookMark;

          HResult = Table.FieldByName("ChangePasswordAtNextLogon").AsBoolean;

          Table.Bookmark = FOldBookMark;
      }
      else
      {
          HResult = Table.FieldByName("ChangePasswordAtNextLogon").AsBoolean;
      }
 
      return HResult;
    }

 
    public  Boolean GetDisabled()
    {
      Boolean HResult = false;
      if (Table.Bookmark != FBookMark)
      {
          FOldBookMark = Table.Bookmark;
        Table.Bookmark = FBookMark;
        HResult = Table.FieldByName("Disabled").AsBoolean;
        Table.Bookmark = FOldBookMark;
      }
      else
      {
          HResult = Table.FieldByName("Disabled").AsBoolean;
      }
      return HResult;
    }

    public string GetEmail()
    {
      string HResult = "";
      if (Table.Bookmark != FBookMark)
      {
          FOldBookMark = Table.Bookmark;
        Table.Bookmark = FBookMark;
        HResult = Table.FieldByName("Email").AsString;
        Table.Bookmark = FOldBookMark;
      }
      else
      {
          HResult = Table.FieldByName("Email").AsString;
      }
      return HResult;
    }

    public string GetFisrt_Name()
    {
      string HResult = "";
      if (Table.Bookmark != FBookMark)
      {
          FOldBookMark = Table.Bookmark;
        Table.Bookmark = FBookMark;
        HResult = Table.FieldByName("Fisrt_Name").AsString;
        Table.Bookmark = FOldBookMark;
      }
      else
      {
          HResult = Table.FieldByName("Fisrt_Name").AsString;
      }
      return HResult;
    }

    /// <summary>
    /// Read by both lockout methods; when the cursor is already on this row it takes the else
    /// branch and leaves FOldBookMark untouched.
    /// </summary>
    public Int32 GetGroup()
    {
      Int32 HResult = 0;
      if (Table.Bookmark != FBookMark)
      {
          FOldBookMark = Table.Bookmark;
        Table.Bookmark = FBookMark;
        HResult = Table.FieldByName("Group").AsInteger;
        Table.Bookmark = FOldBookMark;
      }
      else
      {
          HResult = Table.FieldByName("Group").AsInteger;
      }
      return HResult;
    }

    public string GetLast_Name()
    {
      string HResult = "";
      if (Table.Bookmark != FBookMark)
      {
          FOldBookMark = Table.Bookmark;
        Table.Bookmark = FBookMark;
        HResult = Table.FieldByName("Last_Name").AsString;
        Table.Bookmark = FOldBookMark;
      }
      else
      {
          HResult = Table.FieldByName("Last_Name").AsString;
      }
      return HResult;
    }

    /// <summary>
    /// Uses the admin lockout duration when the user's group level is gcAdmin. Example: locked at
    /// 10:00 with 15 minutes, called at 10:05, returns 10; once the lock has run out, 0.
    /// </summary>
    public Int32 GetRemainingLockOutMinutes()
    {
      Int32 HResult;

      // Starts with the server-wide duration; only an owner group found at gcAdmin level switches
      // to the admin one, so an unknown group or a null item keeps the general value.
      Int32 HLockOutMinutes = Server.GetAccountLockoutDuration();
      Int32 HOwnerGroup = GetGroup();
      if (Server.Groups().Locate(HOwnerGroup))
      {
          IGroup HOwnerGroupItem = (IGroup)Server.Groups().CurrentItem();
        if (HOwnerGroupItem != null)
        {
          if (HOwnerGroupItem.GetLevel() == eGroupCredential.gcAdmin)
            HLockOutMinutes = Server.GetAdminAccountLockoutDuration();
        }
      }
      // GetGroup has already run, so this move and restore cannot be disturbed by it.
      FOldBookMark = Table.Bookmark;
      Table.Bookmark = FBookMark;
      DateTime HLockedOutDate = Table.FieldByName("LockedOut").AsDateTime;
      Table.Bookmark = FOldBookMark;
      // Rounding is upward: a lock ending at 10:15 checked at 10:05:30 leaves 9.5 minutes and
      // returns 10.
      HLockedOutDate = HLockedOutDate.AddMinutes((double)HLockOutMinutes);
      if (HLockedOutDate > DateTime.Now)
        HResult = (Int32)Math.Ceiling((HLockedOutDate - DateTime.Now).TotalMinutes);
      else
        HResult = 0;

      return HResult;
    }

    public Boolean GetLockedOut()
    {
      Boolean HResult = false;
      FOldBookMark = Table.Bookmark;
      // Moves before calling GetGroup, so GetGroup sees the bookmark as equal and keeps
      // FOldBookMark as the caller's position for the restore at the end. A getter that saved its
      // own position here would overwrite it.
      Table.Bookmark = FBookMark;
      Int32 HLockOutMinutes = Server.GetAccountLockoutDuration();

      Int32 HOwnerGroup = GetGroup();
      if (Server.Groups().Locate(HOwnerGroup))
      {
          IGroup HOwnerGroupItem = (IGroup)Server.Groups().CurrentItem();
        if (HOwnerGroupItem != null)
        {
          if (HOwnerGroupItem.GetLevel() == eGroupCredential.gcAdmin)
            HLockOutMinutes = Server.GetAdminAccountLockoutDuration();
        }
      }
      // Any lockout date later than OLE Automation date zero, with a duration of zero or less,
      // counts as locked with no time limit.
      if((Table.FieldByName("LockedOut").AsDateTime > DateTime.FromOADate(0))
        && (HLockOutMinutes <= 0))
      {
        HResult = true;
      }
      else
      {
        // Otherwise the user is locked until LockedOut plus the duration is strictly past now; an
        // unset date with a positive duration lies far back and gives false. Example: locked at
        // 10:00 for 15 minutes, still true at exactly 10:15.
        DateTime HLockedOutDate = Table.FieldByName("LockedOut").AsDateTime;
        HLockedOutDate = HLockedOutDate.AddMinutes((double)HLockOutMinutes);
        HResult = !(HLockedOutDate < DateTime.Now);
      }
      Table.Bookmark = FOldBookMark;

      return HResult;
    }

    /// <summary>
    /// Returns the lock start, not its end; adding the lockout duration, as
    /// GetRemainingLockOutMinutes does, gives the time when it lifts.
    /// </summary>
    public DateTime GetLockedOutToDateTime()
    {
      DateTime HResult;
      if (Table.Bookmark != FBookMark)
      {
         
          FOldBookMark = Table.Bookmark;
        Table.Bookmark = FBookMark;

        HResult = Table.FieldByName("LockedOut").AsDateTime;
        
        Table.Bookmark = FOldBookMark;
      }
      else
      {
          HResult = Table.FieldByName("LockedOut").AsDateTime;
      }
      
      return HResult;
    }

    public string GetName()
    {
      string HResult;
      if (Table.Bookmark != FBookMark)
      {
          FOldBookMark = Table.Bookmark;
        Table.Bookmark = FBookMark;
        // The account name is kept in the User column.
        HResult = Table.FieldByName("User").AsString;
        Table.Bookmark = FOldBookMark;
      }
      else
      {
          HResult = Table.FieldByName("User").AsString;
      }
      return HResult;
    }

    public string GetPassword()
    {
      string HResult;
      TCCHEncryptionError HError;
      if (Table.Bookmark != FBookMark)
      {
          FOldBookMark = Table.Bookmark;
        Table.Bookmark = FBookMark;
        // The column holds the encrypted form; DecryptString returns the plain text.
        HResult = MELRILIXStrUtils.DecryptString(Table.FieldByName("Password").AsString, out  HError);
        Table.Bookmark = FOldBookMark;
      }
      else
      {
          HResult = MELRILIXStrUtils.DecryptString(Table.FieldByName("Password").AsString, out HError);
      }

      return HResult;
    }

    /// <summary>
    /// Moves and restores every time, even when the cursor is already on this row.
    /// </summary>
    public Boolean GetPasswordExpired()
    {
      Boolean HResult;
      FOldBookMark = Table.Bookmark;
      Table.Bookmark =  FBookMark;
      double HMaxPasswordAge = Server.GetMaxPasswordAge();
      // A maximum age of zero or less turns expiry off, so the password never counts as expired.
      if ( HMaxPasswordAge <= 0)
        HResult = false;
      else
      {
        DateTime HPasswordChangedAt = Table.FieldByName("PasswordChangedAt").AsDateTime;
        // MaxPasswordAge counts days: a password changed 31 days ago with a 30-day maximum is
        // expired, and one changed 29 days ago is not.
        HPasswordChangedAt = HPasswordChangedAt.AddDays(HMaxPasswordAge);
        HResult = HPasswordChangedAt < DateTime.Now;
      }
	  Table.Bookmark = FOldBookMark;

      return HResult;
    }
#endregion

#region "Setters"
    public void SetCannotChangePassword(Boolean aValue)
    {
      // Like every setter here, writes to the current row without moving to FBookMark, so the
      // cursor must already be on this user.
      Table.FieldByName("CannotChangePassword").AsBoolean = aValue;
    }

    public void SetChangePasswordAtNextLogon(Boolean aValue)
    {
      Table.FieldByName("ChangePasswordAtNextLogon").AsBoolean = aValue;
    }

    public void SetDisabled(Boolean aValue)
    {
      Table.FieldByName("Disabled").AsBoolean = aValue;
    }

    public void SetEmail(  string aValue)
    {
      Table.FieldByName("Email").AsString = aValue;
    }

    /// <summary>
    /// Writes the column spelled Fisrt_Name, the one GetFisrt_Name reads.
    /// </summary>
    public void SetFirst_Name( string aValue)
    {
      Table.FieldByName("Fisrt_Name").AsString = aValue;
    }

    public void SetGroup(  Int32 aValue)
    {
      // Changes the owner group, which decides whether lockout uses the admin duration.
      Table.FieldByName("Group").AsInteger = aValue;
    }

    public void SetLast_Name(string aValue)
    {
      Table.FieldByName("Last_Name").AsString = aValue;
    }

    /// <summary>
    /// Returns false instead of throwing when the write fails, unless MELRILIXShouldReRaise asks
    /// for the exception to propagate.
    /// </summary>
    public Boolean SetLockedOut( DateTime aValue)
    {
      Boolean HResult = true;
        try
        {
            Table.FieldByName("LockedOut").AsDateTime = aValue;
        }
        catch(System.Exception e)
        {
            if (MELRILIXException.MELRILIXShouldReRaise(e))
            {
                throw e;
            }
            HResult = false;
        }

      return HResult;
    }

    public void SetName(string aValue)
    {
      Table.FieldByName("User").AsString = aValue;
    }

    public void SetPassword(string aValue)
    {
      TCCHEncryptionError HError;
      // Storing a password also stamps PasswordChangedAt with now, restarting the window
      // GetPasswordExpired measures.
      Table.FieldByName("Password").AsString = MELRILIXStrUtils.EncryptString(aValue, out HError);
      Table.FieldByName("PasswordChangedAt").AsDateTime=DateTime.Now;
    }

    public DateTime GetPasswordChangedAt()
    {
      DateTime aValue;
      if (Table.Bookmark != FBookMark)
      {
          FOldBookMark = Table.Bookmark;
        Table.Bookmark = FBookMark;
        aValue = Table.FieldByName("PasswordChangedAt").AsDateTime;
        Table.Bookmark = FOldBookMark;
      }
      else
      {
          aValue = Table.FieldByName("PasswordChangedAt").AsDateTime;
      }

      return aValue;
    }
    public void SetPasswordChangedAt(DateTime aValue)
    {
      // Changes the expiry start without touching the password; GetPasswordExpired counts
      // MaxPasswordAge days from it.
      Table.FieldByName("PasswordChangedAt").AsDateTime = aValue;
    }
#endregion

  }
}
