/*
 * Declares a network provider that holds an IServer. CreateServer builds one from a path,
 * configuration, resources, language, Windows account data and an unlock key, and GetServer
 * returns it. The On methods take the TOn delegate types, whose signatures match the Do methods;
 * for example, DoServerPath and TOnServerPathRequested both pass the path by ref.
 */
using System;

namespace GalnoRix
{
    /// Contains common methods with
    /// updaterlib INetworkProvider
    /// SCanUpdateWUI.cs (only for UpdateServer and InstallationServer, not for client side)

    /// This interface encapsulate network exchange

    /// Used with IServerItems

    public interface INetworkProvider
    {
        bool NetworkOnLine
        { get; }
        void DoOptions(ICCHResMan ResMan);
        bool DoUpdate(ICCHResMan ResMan, eLanguage Lang);
        void DoServerProperties(ICCHResMan ResMan);
        void DoServerPath(ref string Path);
        void DoSetShowEndDialog(bool value);
        void SetResMan(ICCHResMan ResMan);
        void OnOptionsRequested(TOnOptionsRequested Proc);
        void OnServerPathRequested(TOnServerPathRequested Proc);
        void OnServerPropertiesRequested(TOnServerPropertiesRequested Proc);
        void OnSetShowEndDialog(TOnSetShowEndDialog Proc);
        IServer GetServer();
        IServer CreateServer(String ServerPath, ICCHConfiguration Config, ICCHResMan ResMan, eLanguage Lang, String WndAccount, String WndDomain, String WndPassword, String UnlockKey);
        String GetPath();
        void SetPath(String aPath);
        void ResetServer();
        void SetGroupData(ICCHConfiguration Config, ICCHResMan ResMan, eLanguage Lang);
        Boolean IsFirstAccessAdmin();
        void SetFirstAccessAdmin();
        eGroupCredential GetContextLevel();
    }
}
