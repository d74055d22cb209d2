/*
 * Marks storage as Volatile, 0, or Stored, 1.
 */
namespace GalnoRix
{
    public enum eStorageType
    {
        Volatile = 0, Stored = 1
    }
}
