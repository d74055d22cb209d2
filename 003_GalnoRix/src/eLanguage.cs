/*
 * Lists languages by number; lLast is 2, one past lFrench.
 */
namespace GalnoRix
{
    public enum eLanguage
    {
        lEnglish = 0,
        lFrench = 1,
        lLast = 2
    }
}
