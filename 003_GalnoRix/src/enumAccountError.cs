/*
 * Lists account check results: 0 is aeUnknow, 1 aeOK and 2 aeOKPasswordChange. Values 3 to 13 name
 * the failure kinds.
 */
namespace GalnoRix
{
    public enum enumAccountError
    {
        aeUnknow = 0,
        aeOK = 1,
        aeOKPasswordChange = 2,
        aePasswordError = 3,
        aeAccountError = 4,
        aeDisabled = 5,
        aeLockOut = 6,
        aeCannotChangePassword = 7,
        aeUnderEdit = 8,
        aeApplicationLocked = 9,
        aeReadOnly = 10,
        aePasswordErrorMinLength = 11,
        aeGroupDisabled = 12,
        aeDenyRunOffline = 13
    }
}
