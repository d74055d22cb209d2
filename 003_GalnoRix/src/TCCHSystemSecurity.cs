/*
 * Adds nothing to TCCHOrganizedSecurity; its constructor only calls the base constructor.
 */
using System.Xml.Serialization;
using System.Security;
using System.Security.Cryptography;


namespace GalnoRix
{
    public class TCCHSystemSecurity : TCCHOrganizedSecurity
    {
        public TCCHSystemSecurity()
            : base()
    
        {

        }
    }
}
