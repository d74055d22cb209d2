namespace GalnoRix
{
    /// <summary>
    /// Keeps real values for every header property; Reset clears them all except CreateVersion.
    /// </summary>
    public class TCCHTemplateHeader : TCCHTemplateSignature
    {
        protected string _CopyRight = "";
        protected string _Signature = "";
        protected string _Version = "";
        protected string _LocalSignature = "";
        protected string _CalcVersion = "";

        public TCCHTemplateHeader()
        {
            Reset();
        }

        protected override string GetCopyRight()
        {
            return _CopyRight;
        }

        protected override string GetSignature()
        {
            return _Signature;
        }

        protected override string GetVersion()
        {
            return _Version;
        }

        protected override string GetLocalSignature()
        {
            return _LocalSignature;
        }

        protected override string GetCalcVersion()
        {
            return _CalcVersion;
        }

        protected override void SetCopyRight(string Value)
        {
            _CopyRight = Value;
        }

        protected override void SetSignature(string Value)
        {
            _Signature = Value;
        }

        protected override void SetVersion(string Value)
        {
            _Version = Value;
        }

        protected override void SetLocalSignature(string Value)
        {
            _LocalSignature = Value;
        }

        protected override void SetCalcVersion(string Value)
        {
            _CalcVersion = Value;
        }

        public virtual void Reset()
        {
            _CopyRight = "";
            _Signature = "";
            _Version = "";
            _LocalSignature = "";
            _CalcVersion = "";
        }
    }
}
