/*
 * Supplies a storage creator with an empty identifier and no storage, plus a helper that matches a
 * query's identifier against its own regardless of letter case.
 */
using System;
using MELRILIXNative;
using MELRILIXFramework;

namespace GalnoRix
{
  public class TCCHStorageCreator : ICCHStorageCreator
  {
    public string StorageIdentifier
    {
      get
      {
        string lRetVal = "";
        return lRetVal;
      }
    }
    #region Constructor, Destructors 
    public TCCHStorageCreator()
    {
    }
    ~TCCHStorageCreator()
    {
    }
    #endregion Constructor, Destructors 
    public virtual void GetStorage(ICCHStorageQuery aStorageQuery, out ICCHStorage aStorage)
    {
      // The out parameter must be assigned, so callers always get null here.
      aStorage = null;
    }

    protected bool IsRequiredStorage(ICCHStorageQuery aStorageQuery)
    {
      // if equal
      bool lRetVal = (aStorageQuery.Identifier.ToLower().CompareTo(StorageIdentifier.ToLower()) == 0);
      return lRetVal;
    }
  }
}
