/*
 * Declares one group record on a server: ID, credential level, display name, local profile flag,
 * description and installer command. It also exposes two configurations and an IUsers accessor.
 */
using System;

namespace GalnoRix
{
   public interface IGroup : IServerSingleItem
    {
        int GetID();
        eGroupCredential GetLevel();
        String GetDisplayName();
        Boolean GetLocalProfil();
        String GetDescription();
        String GetInstallerCommand();

        void SetDisplayName(String aValue);
        void SetLevel(eGroupCredential aValue);
        void SetLocalProfil(Boolean aValue);
        void SetDescription(String aValue);
        void SetInstallerCommand(String aValue);
        ICCHConfiguration Configuration();
        ICCHConfiguration LocalConfiguration();
        void ResetConfigurations();
        IUsers Users();
    }
}
