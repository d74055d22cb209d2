using System.IO;

namespace GalnoRix
{
    /// <summary>
    /// The rights of the current user's group, read from section "GroupAccess" of the
    /// configuration ("EditionRight&lt;kind&gt;" as a TCCHFileEditionRights number,
    /// "Service&lt;n&gt;" as a boolean); what is not set is allowed. Also keeps the storage
    /// creators the application registers.
    /// </summary>
    public class TCCHGroupAccess : ICCHGroupAccess, ICCHGroupAccessUtils
    {
        public const string GroupAccessSection = "GroupAccess";

        private readonly ICCHConfiguration FConfig;
        private readonly TCCHStorageFactory FStorageFactory = new TCCHStorageFactory();

        public TCCHGroupAccess(ICCHConfiguration aConfig, ICCHResMan aResMan)
        {
            FConfig = aConfig;
        }

        public TCCHFileEditionRights getEditionRight(TCCHTemplateKind aTemplateKind)
        {
            return (TCCHFileEditionRights)FConfig.AsInteger(GroupAccessSection, "EditionRight" + (int)aTemplateKind, (int)TCCHFileEditionRights.feFullControl);
        }

        /// <summary>Creating a template of a kind needs full control of that kind.</summary>
        public TCCHPermissionRights getNewTemplateRight(TCCHTemplateKind aTemplateKind)
        {
            return getEditionRight(aTemplateKind) == TCCHFileEditionRights.feFullControl
                ? TCCHPermissionRights.prAllow : TCCHPermissionRights.prDisallow;
        }

        /// <summary>
        /// Opening an existing template needs some edition right of its kind, and a file that
        /// exists.
        /// </summary>
        public TCCHPermissionRights getExistingTemplateRights(TCCHTemplateKind aTemplateKind, string aFileName)
        {
            if (!string.IsNullOrEmpty(aFileName) && !File.Exists(TCCHVIOs.ExpandShellPath(aFileName)))
                return TCCHPermissionRights.prDisallow;
            return getExistingTemplateRightsById(aTemplateKind, aFileName);
        }

        public TCCHPermissionRights getExistingTemplateRightsById(TCCHTemplateKind aTemplateKind, string aFileId)
        {
            return getEditionRight(aTemplateKind) == TCCHFileEditionRights.feNone
                ? TCCHPermissionRights.prDisallow : TCCHPermissionRights.prAllow;
        }

        public TCCHPermissionRights getServiceRight(int aServiceKind)
        {
            return FConfig.AsBoolean(GroupAccessSection, "Service" + aServiceKind, true)
                ? TCCHPermissionRights.prAllow : TCCHPermissionRights.prDisallow;
        }

        /// <summary>Registers the creator under its storage identifier.</summary>
        public void RegisterStorageCreator(TCCHStorageCreatorClass AStorageCreatorClass)
        {
            FStorageFactory.AddCreator(new TCCHStorageQuery { Identifier = AStorageCreatorClass.StorageIdentifier }, AStorageCreatorClass);
        }

        public void UnRegisterStorages()
        {
            FStorageFactory.RemoveAllCreators();
        }

        public TCCHStorageFactory getStorageFactory()
        {
            return FStorageFactory;
        }
    }
}
