/*
 * Wraps the inherited FFilePath in a setter and a getter; setting the path also marks PropertyList
 * dirty.
 */
using ShineOn.Rtl;

namespace GalnoRix
{
    public class TCCHUserSecurity : TBasicMELRILIXSecurity, ICCHUserSecurity
    {
        public void SetPath(string aPath)
        {
            FFilePath = aPath;
            PropertyList.SetDirty();
        }

        public string getPath()
        {
            return FFilePath;
        }
    }
}
