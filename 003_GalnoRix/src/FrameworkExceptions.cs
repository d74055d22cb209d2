/*
 * Declares two enumerations, security modes and file categories; in each the first member is 0 and
 * is therefore the default value.
 */
namespace GalnoRix
{
    public enum enumSecurityModeManager
    {
        sUser,
        sUserNoUI,
        sUserForceUI,
        sNetwork,
        sSystem,
        sLocal
    };

    public enum enumFileType
    {
	    ftUser,
	    ftNetworkData,
	    ftNetworkPreferences,
	    ftLocalData,
	    ftLocalPreferences,
	    ftApplicationSystem,
        ftProfil,
        ftMELRILIXSystem
    }
}
