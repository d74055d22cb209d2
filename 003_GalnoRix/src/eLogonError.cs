/*
 * Lists logon outcomes; lUnknow is 0 and lOk is 1.
 */
namespace GalnoRix
{
    public enum eLogonError
    {
        lUnknow, lOk, lUser, lPassword, lDisabled
    }
}
