#region

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Melrilix;

#endregion

namespace GalnoRix
{
/// <summary>
/// Stands in for a query component over local XML data files: Add picks the table from the query
/// text and keeps the rows its where clause names; Post writes this query's own changes into what
/// the file holds then.
/// </summary>
public class TSQL
{
private string fText = "";
private System.Data.DataSet fDataSet = null;
private System.Data.DataTable fDataTable = null;


	// TSQL ////////////////////////////////////////////////////////////////
	//
	//
	// Constructeur de la classe.
	//
	// Valeur retourné: aucune
	//**********************************************************************
	public TSQL()
		{
		// The data set comes from ServerObject, which is expected to define the Server, Groups and
		// Users tables that Add looks up by name.
		this.fDataSet = new ServerObject();
		}

    public int CurrentRow { get; set; }
    
    public string Text
    {
      get { return fText; }
      set { fText = value; }
    }

    public DataSet DataSet
    {
      get { return fDataSet; }
      set { fDataSet = value; }

    }

    public DataTable DataTable
    {
      get { return fDataTable; }
      set { fDataTable = value; }

    }

	public void LoadFromStream(TCCHVIOs vio)
	{

		// Reads only what remains after the stream's current position, so a caller that has
		// already consumed a header gets just the tail.
		byte[] Buffer = new byte[vio.Size - vio.Position];
		vio.Read(Buffer);

		string s = AnsiEncoding.GetString(Buffer);


		// The split values are not stored anywhere, so loading has no effect on the data set.
		string[] Values = s.Split(';');
	}


    /// <summary>
    /// The file is read from the folder the query names, and what is read counts as unchanged. A
    /// table whose file is missing gets the default rows given, if any (the server's settings: a
    /// new server has no groups or accounts but those its creator adds), as this query's inserts.
    /// </summary>
    private void InitTable(string filename, Action populateTable)
    {
        fFileName = fDataFolder + filename;
        lock (FileLock)
        {
            if (File.Exists(fFileName))
            {
                fDataTable.ReadXml(fFileName);
                fDataTable.AcceptChanges();
            }
            else
                populateTable?.Invoke();
        }
    }

    /// <summary>
    /// Writes this query's inserts, edits and deletes into the rows the file holds now, so another
    /// query's changes are kept. Rows are matched by the values this query read.
    /// </summary>
    private void SaveTable()
    {
        if (fDataTable.GetChanges() == null && fDeleted.Count == 0)
            return;
        DataTable stored = new ServerObject().Tables[fDataTable.TableName];
        // A query released by the finalizer writes back on its own thread.
        lock (FileLock)
        {
            if (File.Exists(fFileName))
                stored.ReadXml(fFileName);
            foreach (object[] values in fDeleted)
                Find(stored, values)?.Delete();
            foreach (DataRow row in fDataTable.Rows)
            {
                if (row.RowState == DataRowState.Added)
                    stored.Rows.Add(row.ItemArray);
                else if (row.RowState == DataRowState.Modified)
                {
                    DataRow target = Find(stored, Values(row, DataRowVersion.Original));
                    if (target != null)
                        target.ItemArray = row.ItemArray;
                }
            }
            stored.WriteXml(fFileName);
        }
        fDataTable.AcceptChanges();
        fDeleted.Clear();
    }

    private static object[] Values(DataRow row, DataRowVersion version)
    {
        return row.Table.Columns.Cast<DataColumn>().Select(column => row[column, version]).ToArray();
    }

    private static DataRow Find(DataTable table, object[] values)
    {
        return table.Rows.Cast<DataRow>().FirstOrDefault(row => row.RowState != DataRowState.Deleted && row.ItemArray.SequenceEqual(values));
    }

    /// <summary>Removes a row; Post removes what it held from the file.</summary>
    public void RemoveRow(int index)
    {
        DataRow row = fDataTable.Rows[index];
        if (row.RowState != DataRowState.Added)
            fDeleted.Add(Values(row, DataRowVersion.Original));
        fDataTable.Rows.RemoveAt(index);
    }

    /// <summary>
    /// The current row's bookmark names that row while it stays in the table; a position off the
    /// rows is its number.
    /// </summary>
    public string Bookmark
    {
        get
        {
            if (fDataTable == null || CurrentRow < 0 || CurrentRow >= fDataTable.Rows.Count)
                return CurrentRow.ToString();
            DataRow row = fDataTable.Rows[CurrentRow];
            int mark = fMarked.IndexOf(row);
            if (mark < 0)
            {
                mark = fMarked.Count;
                fMarked.Add(row);
            }
            return "R" + mark;
        }
        set
        {
            // A removed row's bookmark leaves the position where the removal put it.
            if (value.StartsWith("R") && int.TryParse(value.Substring(1), out int mark) && mark < fMarked.Count && fDataTable != null)
            {
                int index = fDataTable.Rows.IndexOf(fMarked[mark]);
                if (index >= 0)
                    CurrentRow = index;
            }
            else if (int.TryParse(value, out int row))
                CurrentRow = row;
        }
    }

    // The folder of the file named between the query's quotes, with its trailing separator.
    private string fDataFolder = "";
    private string fFileName = "";
    // What the removed rows held when read.
    private readonly List<object[]> fDeleted = new List<object[]>();
    private readonly List<DataRow> fMarked = new List<DataRow>();
    // One query at a time reads or writes the data files.
    private static readonly object FileLock = new object();

    /// <summary>
    /// Matching is a substring test on the query text, so the first file name found wins, checked
    /// in the order Server, Groups, Users.
    /// </summary>
    public void Add(string aQuery)
    {
        int start = aQuery.IndexOf('"');
        int end = start < 0 ? -1 : aQuery.IndexOf('"', start + 1);
        if (end > start)
        {
            string file = aQuery.Substring(start + 1, end - start - 1);
            fDataFolder = file.Substring(0, file.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }
        if (aQuery.Contains("Server.dat"))
        {
            fDataTable = fDataSet.Tables["Server"];
            InitTable("Server.dat", PopulateServerTable);
        }
        else if (aQuery.Contains("Groups.dat"))
        {
            fDataTable = fDataSet.Tables["Groups"];
            InitTable("Groups.dat", null);
        }
        else if (aQuery.Contains("Users.dat"))
        {
            fDataTable = fDataSet.Tables["Users"];
            InitTable("Users.dat", null);
        }

        else
            throw (new Exception("Query not associated with valid table."));
        // A where clause such as "where Group =3" keeps only the rows whose column holds that value.
        Match where = Regex.Match(aQuery, @"\bwhere\s+(\w+)\s*=\s*([^\s;]+)", RegexOptions.IgnoreCase);
        if (where.Success)
        {
            foreach (DataRow row in fDataTable.Rows.Cast<DataRow>().ToList())
                if (Convert.ToString(row[where.Groups[1].Value]) != where.Groups[2].Value)
                    fDataTable.Rows.Remove(row);
        }
    }

    /// <summary>
    /// Post compares by reference, so it only saves if DataTable still holds the exact table object
    /// that Add selected from the data set.
    /// </summary>
    public void Post()
    {
        if (ReferenceEquals(fDataTable, fDataSet.Tables["Server"])
            || ReferenceEquals(fDataTable, fDataSet.Tables["Groups"])
            || ReferenceEquals(fDataTable, fDataSet.Tables["Users"]))
            SaveTable();
        else
            throw (new Exception("Query not associated with valid table."));

    }

    private void PopulateServerTable()
    {
        // Default rows are meant for an empty table only; a second call would add duplicates.
        System.Diagnostics.Debug.Assert(fDataTable.Rows.Count == 0);
        var myRow = fDataTable.NewRow();

        myRow["Server"] = "Test Server";
        myRow["AcceptConnection"] = true;
        myRow["DefaultLanguage"] = "FR";

        myRow["MinPasswordLength"] = 4;
        // A MaxPasswordAge of 0 means passwords never expire; see TUser.GetPasswordExpired.
        myRow["MaxPasswordAge"] = 0;
        // Lockout durations are in minutes; TUser adds them to the LockedOut time.
        myRow["AccountThreshold"] = 3;
        myRow["AccountLockoutDuration"] = 15;
        myRow["AdminAccountLockoutDuration"] = 15;
        myRow["AllowSavePassword"] = true;

        myRow["VersionMajor"] = 1;
        myRow["VersionMinor"] = 1;
        myRow["VersionString"] = 1;

        myRow["Impersonate_User"] = "";
        myRow["Impersonate_Domain"] = "";
        myRow["Impersonate_Password"] = "";

        myRow["EditedBy"] = "Alex Martin";

        myRow["ActivationKey"] = "ACTIVATION-KEY-PLACEHOLDER";


        fDataTable.Rows.Add(myRow);
    }
    private void PopulateGroupsTable()
    {
        System.Diagnostics.Debug.Assert(fDataTable.Rows.Count == 0);
        var myRow = fDataTable.NewRow();

        myRow["Object"] = 1;
        myRow["Group"] = 1;
        myRow["DisplayName"] = "Administrators";
        myRow["Level"] = 1;
        myRow["LocalProfil"] = true;
        myRow["Description"] = "";
        myRow["InstallerCommand"] = "";
        myRow["EditedBy"] = "Alex Martin";
        fDataTable.Rows.Add(myRow);

        myRow = fDataTable.NewRow();
        
        myRow["Object"] = 1;
        myRow["Group"] = 2;
        myRow["DisplayName"] = "Dummy Group";
        myRow["Level"] = 1;
        myRow["LocalProfil"] = true;
        myRow["Description"] = "";
        myRow["InstallerCommand"] = "";
        myRow["EditedBy"] = "Sam Roy";
        fDataTable.Rows.Add(myRow);

    }
    private void PopulateUsersTable()
    {
        System.Diagnostics.Debug.Assert(fDataTable.Rows.Count == 0);
        var myRow = fDataTable.NewRow();

        myRow["Object"] = 4;
        myRow["User"] = "admin";
        myRow["Group"] = 1;
        myRow["Fisrt_Name"] = "Bozo";
        myRow["Last_Name"] = "Le Clown";
        myRow["Email"] = "";
        myRow["Password"] = "";
        myRow["ChangePasswordAtNextLogon"] = false;
        myRow["CannotChangePassword"] = true;
        myRow["Disabled"] = false;
        myRow["LockedOut"] = DateTime.Now;
        myRow["PasswordChangedAt"] = DateTime.Now.AddDays(7);
        myRow["EditedBy"] = "Alex Martin";
        fDataTable.Rows.Add(myRow);


        // This row repeats the first with the same User key, so a Locate on "admin" finds only the
        // first one.
        myRow = fDataTable.NewRow();
        myRow["Object"] = 4;
        myRow["User"] = "admin";
        myRow["Group"] = 1;
        myRow["Fisrt_Name"] = "Bozo";
        myRow["Last_Name"] = "Le Clown";
        myRow["Email"] = "";
        myRow["Password"] = "";
        myRow["ChangePasswordAtNextLogon"] = false;
        myRow["CannotChangePassword"] = true;
        myRow["Disabled"] = false;
        myRow["LockedOut"] = DateTime.Now;
        myRow["PasswordChangedAt"] = DateTime.Now.AddDays(7);
        myRow["EditedBy"] = "Alex Martin";
        fDataTable.Rows.Add(myRow);


    }

    /// <summary>
    /// Each call wraps the row index current at that moment; moving CurrentRow later does not
    /// change a field that was already returned.
    /// </summary>
    public TField FieldByName(string fieldName)
    {
        return new TField(fieldName, fDataTable, CurrentRow);
    }
}
}
