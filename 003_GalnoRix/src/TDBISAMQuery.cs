/*
 * Emulates a table cursor over an in-memory DataTable held by a TSQL instance. Navigation (First,
 * Next, Locate, Delete) moves TSQL.CurrentRow and keeps the Eof and Bof flags in step. FieldByName
 * hands out TField views, each bound to one column of one row by index, and those views read and
 * write with a type check on the column. Post hands pending changes to TSQL and Cancel rejects the
 * current row's changes. The exception types give callers distinct error kinds, each carrying only
 * a message.
 */
using System;
using System.Linq;
using System.Data;

//Use for replace the TDBISAMQuery object from Delphi.

namespace GalnoRix
{
	public class EDBISAMEngineError : Exception
	{
		public EDBISAMEngineError(String message) : base(message)
		{
		}
	}

	public class ECoumpoundFileNotFound : Exception
	{
		public ECoumpoundFileNotFound(String message) : base(message)
		{
		}
	}

	public class ENoContextFound : Exception
	{
		public ENoContextFound(String message) : base(message)
		{
		}
	}

	public class EDataServerCorrupt : Exception
	{
		public EDataServerCorrupt(String message) : base(message)
		{
		}
	}

	public class EServerIsExclusiveMode : Exception
	{
		public EServerIsExclusiveMode(String message) : base(message)
		{
		}
	}

	public class EServerNoFileRights : Exception
	{
		public EServerNoFileRights(String message) : base(message)
		{
		}
	}

    /// <summary>
    /// Every navigation and edit method dereferences fSQL, so it must be non-null; after Close it
    /// is null and those calls throw NullReferenceException.
    /// </summary>
    public class TDBISAMQuery
    {
		public Object Owner
		{
			get { return fOwner; }
			private set { fOwner = value; }
		}
		private Object fOwner = null;
		public TSQL SQL 
		{
			get { return fSQL; }
			set { fSQL = value; }
		}
		private TSQL fSQL = new TSQL();
		public bool RequestLive 
		{
			get { return fRequestLive; }
			set { fRequestLive = value; }
		}
		private bool fRequestLive = false;
		public String Text 
		{
			get { return fText; }
			set { fText = value; }
		}
		private String fText = "";
		public ETableState State
		{
			get { return fState; }
			set { fState = value; }
		}
		private ETableState fState = ETableState.dsBrowse;
        public bool Eof
        {
            get { return fEof; }
            set { fEof = value; }
        }
		private bool fEof = false;
		public bool Bof
		{
			get { return fBof; }
			set { fBof = value; }
		}
		private bool fBof = false;
		/// <summary>The current row, as text; setting a bookmark moves back to its row.</summary>
		public String Bookmark
		{
			// With no TSQL the bookmark reads as empty text, and an assignment is ignored when
			// either the TSQL or the value is null.
			get { return fSQL == null ? "" : fSQL.Bookmark; }
			set
			{
				if (fSQL != null && value != null)
					fSQL.Bookmark = value;
			}
		}
		public bool ReadOnly
		{
			get { return fReadOnly; }
			set { fReadOnly = value; }
		}
		private bool fReadOnly = false;

		public TDBISAMQuery(Object aOwner)
		{
			fOwner = aOwner;
		}

        public void Cancel()
        {
            // Drops the current row's changes since it was read or last posted.
            if (fSQL.CurrentRow >= 0 && fSQL.CurrentRow < fSQL.DataTable.Rows.Count)
                fSQL.DataTable.Rows[fSQL.CurrentRow].RejectChanges();
        }

		public void Close()
		{
            // Pending changes are posted before the TSQL reference is dropped, because they can't
            // be reached afterwards.
            Post();
			fSQL = null;
		}

        public void Delete()
        {
            // Removes the current row; the next one becomes current.
            fSQL.RemoveRow(fSQL.CurrentRow);
            // Eof is checked against the reduced row count, so removing the last row can leave the
            // cursor past the end.
            fEof = fSQL.CurrentRow >= fSQL.DataTable.Rows.Count;
        }

        public void Edit()
        {
            // An empty table has no row to edit, so a blank row is appended and made current.
            if (fSQL.DataTable.Rows.Count == 0)
            {
                Insert();
            }
            else 	
            { 
            }
        }

        public void ExecSQL()
        {
        }

        public void Insert()
        {
            // The index is set before the add, so it equals the new row's position. With 2 rows,
            // CurrentRow becomes 2 and the appended row lands at index 2.
            fSQL.CurrentRow = fSQL.DataTable.Rows.Count;
            DataRow row = fSQL.DataTable.NewRow();
            fSQL.DataTable.Rows.Add(row);
        }

        public TField FieldByName(String fieldName)
        {
            return fSQL.FieldByName(fieldName);
        }

		public void First()
		{
			fSQL.CurrentRow = 0;
			fBof = true;
			// Eof is true only when there are no rows, so a First-then-while-not-Eof loop makes
			// zero passes on an empty table.
			fEof = fSQL.DataTable.Rows.Count == 0;
		}

        public void Free()
        {
        }

		public bool Locate(String key, Object[] keyValues, ETLocateOption[] options)
		{
	        StringComparer comparer;
			// Semicolons at either end are stripped, so "Group;" becomes "Group". Only one column
			// name is used, and only keyValues[0] is compared.
			key = key.Trim(';');
	        // Case-insensitivity is the only option checked; any other option has no effect.
	        if (options.Contains(ETLocateOption.loCaseInsensitive))
	        {
	            comparer = StringComparer.InvariantCultureIgnoreCase;
	        }
	        else
	        {
	            comparer = StringComparer.InvariantCulture;
	        }
	
	        int row = 0;
	
	        // Scans from row 0 and stops at the first match, so when values are duplicated the
	        // lowest row index wins.
	        while (row < fSQL.DataTable.Rows.Count)
	        {
	            int result = comparer.Compare(fSQL.DataTable.Rows[row][key], keyValues[0]);
	            if (result == 0)
	            {
					fSQL.CurrentRow = row;
	                return true;
	            }
	            else
	            {
	                ++row;
	            }
	        }
			// On a miss the current row becomes -1 rather than staying where it was. Neither
			// outcome updates Eof or Bof.
			fSQL.CurrentRow = -1;
	        return false;
		}

        public void Next()
        {
			++fSQL.CurrentRow;
			fBof = false;
			// Eof turns true once the index passes the last row: with 3 rows, Next from index 2
			// gives 3 and Eof becomes true.
			fEof = fSQL.CurrentRow >= fSQL.DataTable.Rows.Count;
        }

        public void Open()
        {
        }

        public void Post()
        {
            fSQL.Post();
        }

        public void Refresh()
        {
        }
	}

	/// <summary>
	/// Each getter and setter re-reads the row by index and checks the column's DataType, throwing
	/// when the requested type doesn't match. The private fields only cache the last value read or
	/// written.
	/// </summary>
	public class TField
	{
		private DateTime fAsDateTime;
		private String fFieldName;
		private DataTable fDataTable;
		/// <summary>
		/// Fixed at construction, so moving the query afterwards doesn't change which row this
		/// field reads or writes.
		/// </summary>
		private int fRowIndex;

		private bool fAsBoolean = false;
		private int fAsInteger = 0;
		private String fAsString = "";

		public TField(String fieldName, DataTable dataTable, int rowIndex)
		{
			fFieldName = fieldName;
			fDataTable = dataTable;

			fAsDateTime = DateTime.FromOADate(0);
			fRowIndex = rowIndex;
		}

		public bool AsBoolean
		{
			get
			{
				DataRow currentRow = fDataTable.Rows[fRowIndex];
				if (fDataTable.Columns[fFieldName].DataType == typeof(bool))
				{
					// A DBNull cell reads as false instead of reaching Field<bool>.
					if (currentRow.IsNull(fFieldName))
						fAsBoolean = false;
					else
						fAsBoolean = currentRow.Field<bool>(fFieldName);
				}
				else
					throw new Exception("Invalid field type.");
				return fAsBoolean;
			}
			set
			{
				DataRow currentRow = fDataTable.Rows[fRowIndex];
				// The type is checked before any write, so a mismatch leaves both the cache and
				// the row unchanged.
				if (fDataTable.Columns[fFieldName].DataType == typeof(bool))
				{
					fAsBoolean = value;
					currentRow[fFieldName] = value;
				}
				else
					throw new Exception("Invalid field type.");
			}
		}

		public int AsInteger
		{
			get
			{
				DataRow currentRow = fDataTable.Rows[fRowIndex];
				if (fDataTable.Columns[fFieldName].DataType == typeof(int))
				{
					// A DBNull cell reads as 0.
					if (currentRow.IsNull(fFieldName))
						fAsInteger = 0;
					else
						fAsInteger = currentRow.Field<int>(fFieldName);
				}
				else
					throw new Exception("Invalid field type.");
				return fAsInteger;
			}
			set
			{
				DataRow currentRow = fDataTable.Rows[fRowIndex];
				if (fDataTable.Columns[fFieldName].DataType == typeof(int))
				{
					fAsInteger = value;
					currentRow[fFieldName] = value;
				}
				else
					throw new Exception("Invalid field type.");
			}
		}

		public String AsString
		{
			get
			{
				DataRow currentRow = fDataTable.Rows[fRowIndex];
				if (fDataTable.Columns[fFieldName].DataType == typeof(String))
				{
					// There is no null check here: Field<String> turns a DBNull cell into a null
					// string, and that null is returned as is.
					fAsString = currentRow.Field<String>(fFieldName);
				}
				else
					throw new Exception("Invalid field type.");
				return fAsString;
			}
			set
			{
				DataRow currentRow = fDataTable.Rows[fRowIndex];
				if (fDataTable.Columns[fFieldName].DataType == typeof(String))
				{
					fAsString = value;
					currentRow[fFieldName] = value;
				}
				else
					throw new Exception("Invalid field type.");
			}
		}

		public DateTime AsDateTime
		{
			get
			{
				DataRow currentRow = fDataTable.Rows[fRowIndex];
				if (fDataTable.Columns[fFieldName].DataType == typeof(DateTime))
				{
					// A DBNull cell reads as default(DateTime), not the OLE zero date the cache
					// starts with.
					if (currentRow.IsNull(fFieldName))
						fAsDateTime = new DateTime();
					else
						fAsDateTime = currentRow.Field<DateTime>(fFieldName);
				}
				else
					throw new Exception("Invalid field type.");
				return fAsDateTime;
			}
			set
			{
				DataRow currentRow = fDataTable.Rows[fRowIndex];
				if (fDataTable.Columns[fFieldName].DataType == typeof(DateTime))
				{
					fAsDateTime = value;
					currentRow[fFieldName] = value;
				}
				else
					throw new Exception("Invalid field type.");
			}
		}
	}
}
