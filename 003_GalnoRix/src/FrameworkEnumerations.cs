/*
 * Declares shared enumerations for configuration level, change operation, path form, profile kind
 * and account-check outcome; they carry no behavior of their own.
 */
namespace GalnoRix
{
    public enum enumLevelType
    {
	    /// <summary>
	    /// The explicit values keep these members at 0 and 1 even if they are reordered.
	    /// </summary>
	    ltUserConfiguration = 0,
	    ltApplicationSystem = 1
    }

    public enum enumOperation 
    { 
	    oInsert, 
	    oDelete, 
	    oChange 
    }

    public enum enumUriType { utUNC, utMAP }

    public enum enumProfileType { pUnknow, pLocal, pNetwork, pFail }

    public enum enumAccountValidation
    {
        /// <summary>
        /// This first member is 0, so an unset enumAccountValidation reads as avUnknow.
        /// </summary>
        avUnknow,
        avOK,
        avOKPasswordChange,
        avNOServer,
        avCancel,
        avPasswordError,
        avAccountError,
        avNetPasswordError,
        avNetAccountError,
        avAccountNotUsable,
        avAccountOwner,
        avCannotChangePassword,
        avDisabled,
        avUnderEdit,
        avLockOut,
        avApplicationLocked,
        avReadOnly,
        avPasswordErrorMinLength,
        avGroupDisabled,
        avDenyRunOffline,
        avIniNotThere
    }
}
