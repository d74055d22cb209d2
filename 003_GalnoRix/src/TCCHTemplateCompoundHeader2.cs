/*
 * Keeps a compound template header's group flags inside its local signature, and adds the local
 * signature and create version to what is loaded from and saved to a compound. Both flags read and
 * write that one field, so setting either flag to false selects the other constant. A failure
 * while reading the two extra header strings calls Reset instead of propagating.
 */
namespace GalnoRix
{
    public class TCCHTemplateCompoundHeader2 : TCCHTemplateCompoundHeader
    {
        public static readonly string LocalSignatureMELRILIX = "MELRILIX Group";
        public static readonly string LocalSignatureUser = "User Group";

        public TCCHTemplateCompoundHeader2(TCompound ACompound = null)
            : base(ACompound)
        {
        }

        protected override bool GetIsMELRILIXGroup()
        {
            // A signature equal to neither constant, such as an empty one, makes both group
            // getters return false.
            return _LocalSignature.Equals(LocalSignatureMELRILIX);
        }

        protected override bool GetIsUserGroup()
        {
            return _LocalSignature.Equals(LocalSignatureUser);
        }

        protected override void SetIsMELRILIXGroup(bool Value)
        {
            if (Value)
                _LocalSignature = LocalSignatureMELRILIX;
            else
                _LocalSignature = LocalSignatureUser;
        }

        protected override void SetIsUserGroup(bool Value)
        {
            if (Value)
                _LocalSignature = LocalSignatureUser;
            else
                _LocalSignature = LocalSignatureMELRILIX;
        }

        public override void LoadFromCompound(TCompound ACompound)
        {
            base.LoadFromCompound(ACompound);
            try
            {
                LocalSignature = GetHeaderStr(ACompound, TCCHTemplateCompoundHeader.LocalSignaturePath);
                CreateVersion = GetHeaderStr(ACompound, TCCHTemplateCompoundHeader.CreateVersionPath);
            }
            catch
            {
                Reset();
            }
        }

        public override void SaveToCompound(TCompound ACompound)
        {
            base.SaveToCompound(ACompound);
            SetHeaderStr(ACompound, TCCHTemplateCompoundHeader.LocalSignaturePath, LocalSignature);
            SetHeaderStr(ACompound, TCCHTemplateCompoundHeader.CreateVersionPath, CreateVersion);
        }
    }
}
