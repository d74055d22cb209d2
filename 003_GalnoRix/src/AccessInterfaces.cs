namespace GalnoRix
{
    /// <summary>The rights of the current user's group.</summary>
    public interface ICCHGroupAccess
    {
        TCCHFileEditionRights getEditionRight(TCCHTemplateKind aTemplateKind);
        TCCHPermissionRights getNewTemplateRight(TCCHTemplateKind aTemplateKind);
        TCCHPermissionRights getExistingTemplateRights(TCCHTemplateKind aTemplateKind, string aFileName);
        TCCHPermissionRights getExistingTemplateRightsById(TCCHTemplateKind aTemplateKind, string aFileId);
        TCCHPermissionRights getServiceRight(int aServiceKind);
    }

    /// <summary>The storage creators behind the group's rights.</summary>
    public interface ICCHGroupAccessUtils
    {
        void RegisterStorageCreator(TCCHStorageCreatorClass AStorageCreatorClass);
        void UnRegisterStorages();
        TCCHStorageFactory getStorageFactory();
    }

    /// <summary>
    /// What the unlock-code check asks of its host program: dialogs and messages. The host hands
    /// it in; GalnoRix has none of its own.
    /// </summary>
    public interface ICCHUnlockCodeAccessor
    {
        bool UnlockAvailable();
        void showInvalidKeyMessage(ICCHUnlockCodeBasic aUnlockCode);
        TCCHActivationResult ShowActivationDialog(ICCHUnlockCodeBasic aUnlockCode, TCCHActivationFrom aFrom);
        bool showActivationMessage(ICCHUnlockCodeBasic aUnlockCode);
        void ShowInvalidKey(ICCHUnlockCodeBasic aUnlockCode);
        void ShowInvalidTransfert(ICCHUnlockCodeBasic aUnlockCode);
        void ShowRestartMessage(ICCHUnlockCodeBasic aUnlockCode);
        void ShowCannotWriteTheKey(ICCHUnlockCodeBasic aUnlockCode);
    }
}
