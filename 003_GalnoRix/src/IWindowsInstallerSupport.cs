/*
 * Declares installer support. Initialize takes configuration, resources and language. Client or
 * server updates run from an ICCHBasicSecurity, the application can restart, and extended MSI
 * properties on an ICCHOrganizedSecurity can be added, removed or listed.
 */
using GalnoRix;
using System;

namespace GalnoRix
{
    public interface IWindowsInstallerSupport
    {
         void Initialize(ICCHConfiguration aUnderConstructionConfiguration, ICCHResMan aRessourceManager, eLanguage aLanguage);
         void ExecuteClientUpdate(ICCHBasicSecurity aConf);
         void ExecuteServerUpdate(ICCHBasicSecurity aConf);
         void RestartApplication();
         void AddMSIExtendedProperty(ICCHOrganizedSecurity AOrganizedSecurity, String AProperty, String AValue, TCCHMSIPropertyType AType);
         void RemoveMSIExtendedProperty(ICCHOrganizedSecurity AOrganizedSecurity, String AProperty);
         String GetMSIExtendedProperties(ICCHOrganizedSecurity AOrganizedSecurity);
    }
}
