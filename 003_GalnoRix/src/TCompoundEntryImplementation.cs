namespace GalnoRix
{
    /// <summary>
    /// Base of every compound entry: the steps a storage or a stream implements.
    /// </summary>
    public abstract class TCompoundEntryImplementation
    {
        public abstract void SetChanged(bool value);

        public abstract void Kill();

        public abstract void Fold(int OverPos);

        public abstract int Load(bool WithChilds, bool LoadOnlyTheOne, string aStreamName, bool isStream);

        public abstract void Save(bool OnlyChilds);
    }
}
