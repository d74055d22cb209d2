/*
 * Subclass of TCCHOrganizedSecurity that only calls the base constructor.
 */
using Rct3e;
using MELRILIXNative;

namespace GalnoRix
{
    public class TCCHNetworkSecurity : TCCHOrganizedSecurity
    {
        public TCCHNetworkSecurity()
            : base()
        {
        }
    }
}
