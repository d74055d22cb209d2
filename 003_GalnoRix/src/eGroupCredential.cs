/*
 * Lists group credential levels: recycle bin 0, admin 1, user 2.
 */
namespace GalnoRix
{
    public enum eGroupCredential
    {
        gcRecycleBin, gcAdmin, gcUser
    }
}
