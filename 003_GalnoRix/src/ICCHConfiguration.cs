namespace GalnoRix
{
    /// <summary>A configuration read and written by section and key.</summary>
    public interface ICCHConfiguration
    {
    }
}
