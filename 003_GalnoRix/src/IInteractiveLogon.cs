/*
 * Declares the logon contract: Initialize takes configuration, resources and language. Execute
 * updates profile type, user name and password by reference and returns an enumAccountValidation.
 */
using System;
using GalnoRix;

namespace GalnoRix
{
    public delegate void ProfilLoadDelegate(ref enumProfileType aProfileType, ref String aUserName);

    public interface IInteractiveLogon
    {
        void Initialize(ICCHConfiguration aUnderConstructionConfiguration, ICCHResMan aRessourceManager, eLanguage aLanguage);
        enumAccountValidation Execute(ref enumProfileType aProfileType, ref String aUserName, ref String aPassword);
        void SetCommonAllUserData(ICCHBasicSecurity aConf);
        void SetCurrentUserData(ICCHBasicSecurity aConf, enumFileType aFileType);
    }
}
