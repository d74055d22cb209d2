/*
 * Keeps a registry that maps storage identifiers to creator objects and passes storage requests to
 * the creator that matches. Creators are registered, looked up and removed by the Identifier of a
 * query object. Every identifier comparison lowercases both sides, so "Main" and "main" name the
 * same entry. AddCreator skips identifiers already present, so the list holds at most one item per
 * identifier, and GetStorage leaves the actual construction to the creator it finds.
 */
using System;
using System.Linq;
using ShineOn.Rtl;
using System.Data.SqlClient;
using System.Management;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;
using ShineOn.Rtl.Data.SQLite;
using MelrilixNative.SQLite;

namespace GalnoRix
{
    public class TCCHStorageFactory
    {
        private List<TCCHStorageCreatorListItem> FStorageCreatorList;

        public TCCHStorageFactory()
        {
            FStorageCreatorList = new List<TCCHStorageCreatorListItem>();
        }

        /// <summary>
        /// Returns -1 instead of a count once the finalizer has set the list to null.
        /// </summary>
        public int Count
        {
            get
            {
                if (FStorageCreatorList != null)
                    return FStorageCreatorList.Count();
                else
                    return -1;
            }
        }

        ~TCCHStorageFactory()
        {
            FStorageCreatorList = null;
        }

        /// <summary>
        /// A throwaway item is built only so StorageCreatorListComp can serve as the match test.
        /// aStorage is set to null first, so the caller gets null when no creator matches;
        /// otherwise it gets whatever the first matching creator returns.
        /// </summary>
        public void GetStorage(ICCHStorageQuery aStorageQuery, out ICCHStorage aStorage)
        {
            aStorage = null;
            TCCHStorageCreatorListItem Item = new TCCHStorageCreatorListItem();
            try
            {
                Item.Identifier = aStorageQuery.Identifier;

                var listFinded = FStorageCreatorList.Where(s => StorageFactory.StorageCreatorListComp(s, Item));

                var aux = listFinded.ToList();
                if (aux.Count > 0)
                {
                    aux[0].StorageCreator.GetStorage(aStorageQuery, out aStorage);
                }
            }
            finally
            {
                Item = null;
            }
        }

        /// <summary>
        /// An identifier that differs from an existing one only in case is ignored, so the first
        /// creator registered stays in place until it is removed.
        /// </summary>
        public void AddCreator(ICCHStorageQuery aStorageQuery, ICCHStorageCreator aStorageCreator)
        {
            TCCHStorageCreatorListItem Item = new TCCHStorageCreatorListItem();
            Item.Identifier = aStorageQuery.Identifier;
            Item.StorageCreator = aStorageCreator;

            if (FStorageCreatorList.Find(
                delegate(TCCHStorageCreatorListItem t)
                {
                    return (t.Identifier.ToLower().Equals(Item.Identifier.ToLower()));
                }
                ) == null)
            {
                FStorageCreatorList.Add(Item);
            }

        }

        /// <summary>
        /// Removes the entry whose identifier matches ignoring case; an unknown identifier leaves
        /// the list unchanged.
        /// </summary>
        public void RemoveCreator(ICCHStorageQuery aStorageQuery)
        {
            TCCHStorageCreatorListItem Item = new TCCHStorageCreatorListItem();
            try
            {
                Item.Identifier = aStorageQuery.Identifier;
                TCCHStorageCreatorListItem aux = FStorageCreatorList.Find(
                delegate(TCCHStorageCreatorListItem t)
                {
                    return (t.Identifier.ToLower().Equals(Item.Identifier.ToLower()));
                }
                );
                if (aux != null)
                {
                    FStorageCreatorList.Remove(aux);
                }

            }
            finally
            {
                Item = null;
            }
        }

        public void RemoveAllCreators()
        {
            this.FStorageCreatorList.Clear();
        }

    }

    /// <summary>
    /// Pairs one identifier with the creator that serves it; the identifier starts as an empty
    /// string, not null.
    /// </summary>
    public class TCCHStorageCreatorListItem
    {
        private string FIdentifier = string.Empty;
        private ICCHStorageCreator FStorageCreator = null;

        public string Identifier
        {
            get
            {
                return FIdentifier;
            }
            set
            {
                FIdentifier = value;
            }
        }

        public ICCHStorageCreator StorageCreator
        {
            get
            {
                return FStorageCreator;
            }
            set
            {
                FStorageCreator = value;
            }
        }
    }

    /// <summary>
    /// Uses the same lowercase comparison as the delegates in AddCreator and RemoveCreator, so
    /// lookups and registrations agree only while all three stay alike.
    /// </summary>
    public class StorageFactory
    {
        public static bool StorageCreatorListComp(TCCHStorageCreatorListItem Data1, TCCHStorageCreatorListItem Data2)
        {
            bool result = (Data1.Identifier.ToLower().Equals(Data2.Identifier.ToLower()));
            return result;
        }
    }

    public class TCCHStorageQuery : ICCHStorageQuery
    {
        private string FIdentifier = string.Empty;

        public string Identifier
        {
            get
            {
                string retorno = FIdentifier;
                return retorno;
            }
            set
            {
                FIdentifier = value;
            }
        }
    }
}
