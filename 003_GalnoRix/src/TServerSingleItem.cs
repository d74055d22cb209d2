/*
 * Represents one record of a DBISAM query, identified by the bookmark captured when the query is
 * assigned, and uses that record's EditedBy field as an edit marker. Edit moves the cursor to the
 * record, stores the current account in EditedBy, posts it and then reopens the record for the
 * caller's changes. Post or Cancel blanks the marker and moves the cursor back to the position
 * saved before the move. Editable checks the record with a trial Edit and Cancel. Exceptions are
 * swallowed unless MELRILIXShouldReRaise asks for a rethrow; the Boolean methods then return
 * false.
 */
using System;

namespace GalnoRix
{
    public class TServerSingleItem : TServerItem, IServerSingleItem
    {
        /// <summary>
        /// Setting the query also records its current bookmark as this item's record, so the query
        /// must already be on that row; assigning null clears the bookmark.
        /// </summary>
        protected TDBISAMQuery Table
        {
            get { return FTable; }
            set
            {
                FTable = value;
                FBookMark = (FTable == null) ? null : FTable.Bookmark;
            }
        }

        protected string DatabaseName
        {
            get { return FDatabaseName; }
            set { FDatabaseName = value; }
        }
        //******************************************************************************
        public void Cancel()
        {
            try
            {
                // Pending field changes are thrown away first, so the Edit and Post that follow
                // only blank EditedBy.
                if (FUnderEdit == true)
                    FTable.Cancel();

                FTable.Edit();
                FTable.FieldByName("EditedBy").AsString = "";
                FTable.Post();
                // Returns the cursor to where it was before Edit or Editable moved it to this
                // record.
                FTable.Bookmark = FOldBookMark;
                FTable.Refresh();
                FUnderEdit = false;
            }
            catch (Exception ex)
            {
                if (MELRILIXException.MELRILIXShouldReRaise(ex))
                    throw ex;
            }
        }

        protected TDBISAMQuery FTable = null;
        protected String FDatabaseName = String.Empty;

        /// <summary>
        /// FBookMark names this item's record; FOldBookMark holds the cursor position saved before
        /// the last move, so it can be restored.
        /// </summary>
        protected string FBookMark = null;
        protected string FOldBookMark = null;
        protected Boolean FUnderEdit = false;
        /// <summary>
        /// Makes the cursor-moving methods (delete, Edit, Editable, Post) wait for one another.
        /// </summary>
        protected TCriticalSection FCriticalSection = null;

        public TServerSingleItem(IServer aOwner, String aDatabaseName, TDBISAMQuery aTable)
            : base(aOwner)
        {
            FDatabaseName = aDatabaseName;
            // Assigned through the property rather than the field, so that FBookMark is captured.
            Table = aTable;
            FCriticalSection = new TCriticalSection();
        }


        //******************************************************************************
        public Boolean delete()
        {
            Boolean Result = true;
            try
            {
                FCriticalSection.Enter();
                // The cursor position is saved before moving to this record, so the caller's
                // position can be restored after the delete.
                FOldBookMark = this.Table.Bookmark;
                FTable.Bookmark = FBookMark;
                FTable.Delete();
                // The saved position is restored unless the query reports both Eof and Bof.
                if(FTable.Eof == false || FTable.Bof == false)
                    FTable.Bookmark = FOldBookMark;
            }
            catch (Exception ex)
            {
                if (MELRILIXException.MELRILIXShouldReRaise(ex))
                    throw ex;
                Result = false;
            }
            finally
            {
                FCriticalSection.Leave();
            }
            return Result;
        }

        //******************************************************************************
        ~TServerSingleItem()
        {
            FCriticalSection.Free();
        }

        //******************************************************************************
        public Boolean Edit()
        {
            Boolean Result = true;
            try
            {
                FCriticalSection.Enter();
                // The flag is set before the record is positioned, so later Post and Cancel calls
                // treat the record as being edited.
                FUnderEdit = true;

                FOldBookMark = Table.Bookmark;
                FTable.Bookmark = FBookMark;

                if (FUnderEdit == true)
                {
                    FTable.Edit();
                    // The account name is posted at once, so other readers see who holds the
                    // record; the second Edit opens a fresh edit for the caller, which Post
                    // commits.
                    FTable.FieldByName("EditedBy").AsString = Server.GetCurrentAccount();
                    FTable.Post();
                    FTable.Edit();
                }
            }
            catch (Exception ex)
            {
                if (MELRILIXException.MELRILIXShouldReRaise(ex))
                    throw ex;
                Result = false;
            }
            finally
            {
                FCriticalSection.Leave();
            }
            return Result;
        }

        //******************************************************************************
        public Boolean Editable()
        {
            FCriticalSection.Enter();

            Boolean Result = true;
            // Refreshed first, so the check sees the row as currently stored.
            FTable.Refresh();
            FOldBookMark = Table.Bookmark;
            FTable.Bookmark = FBookMark;

            try
            {
                // Edit followed by Cancel tests whether the record can enter edit state, without
                // changing it.
                FTable.Edit();
                FTable.Cancel();
            }
            catch (Exception ex)
            {
                // cannot edit
                Result = false;
                if (MELRILIXException.MELRILIXShouldReRaise(ex))
                    throw ex;
            }
            FTable.Bookmark = FOldBookMark;

            FCriticalSection.Leave();
            return Result;
        }

        //******************************************************************************
        public Boolean EditableAndEdit()
        {
            // Edit runs only if the check passed, so false means either step failed.
            Boolean Result = this.Editable();
            if (Result == true)
                Result = this.Edit();
            return Result; 
        }

        //******************************************************************************
        public IUser EditedBy()
        {
            IUser Result = null;
            // Looks up the stored account name among the server's users; the result stays null if
            // no user matches, for example when the marker is blank.
            if (Server.Users().Locate(FTable.FieldByName("EditedBy").AsString))
                Result = (IUser)Server.Users().CurrentItem();
            return Result;
        }

        //******************************************************************************
        public String EditedByName()
        {
            return FTable.FieldByName("EditedBy").AsString;
        }

        //******************************************************************************
        public void Post()
        {
            try
            {
                FCriticalSection.Enter();
                // The marker is blanked in the open edit buffer, so the same Post saves it along
                // with the caller's changes.
                FTable.FieldByName("EditedBy").AsString = "";
                if (FUnderEdit == true)
                    FTable.Post();
                // The earlier cursor position is restored unless the query is at Eof.
                if (FTable.Eof == false)
                    FTable.Bookmark = FOldBookMark;
                FTable.Refresh();
                FUnderEdit = false;


            }
            catch (Exception ex)
            {
                if (MELRILIXException.MELRILIXShouldReRaise(ex))
                    throw ex;
            }
            finally
            {
                FCriticalSection.Leave();
            }
        }

        //******************************************************************************
        public Boolean __ReadOnly()
        {
            return FTable.ReadOnly;
        }

        //******************************************************************************
        public Int32 GetObject()
        {
            // Reads the row the cursor is on at the moment; nothing here moves it to FBookMark.
            return FTable.FieldByName("Object").AsInteger;
        }

        //******************************************************************************
        public void SetObject(Int32 aValue)
        {
            FTable.FieldByName("Object").AsInteger = aValue;
        }
    }
}
