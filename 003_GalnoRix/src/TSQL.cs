#region

using System;
using System.Data;
using Melrilix;

#endregion

namespace GalnoRix
{
/// <summary>
/// Stands in for a query component over local XML data files: Add picks the table from the query
/// text, Post writes that same table back to its file.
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
    /// The file is read from the folder the query names; a table whose file is missing gets its
    /// default rows.
    /// </summary>
    private void InitTable(string filename, Action populateTable)
    {
        filename = fDataFolder + filename;
        if (System.IO.File.Exists(filename))
            fDataTable.ReadXml(filename);
        else
            populateTable();
    }

    private void SaveTable(string filename)
    {
        fDataTable.WriteXml(fDataFolder + filename);

    }

    // The folder of the file named between the query's quotes, with its trailing separator.
    private string fDataFolder = "";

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
            InitTable("Groups.dat", PopulateGroupsTable);
        }
        else if (aQuery.Contains("Users.dat"))
        {
            fDataTable = fDataSet.Tables["Users"];
            InitTable("Users.dat", PopulateUsersTable);
        }

        else
            throw (new Exception("Query not associated with valid table."));
    }

    /// <summary>
    /// Post compares by reference, so it only saves if DataTable still holds the exact table object
    /// that Add selected from the data set.
    /// </summary>
    public void Post()
    {
        if (ReferenceEquals(fDataTable, fDataSet.Tables["Server"]))
            SaveTable("Server.dat");
        else if (ReferenceEquals(fDataTable, fDataSet.Tables["Groups"]))
            SaveTable("Groups.dat");
        else if (ReferenceEquals(fDataTable, fDataSet.Tables["Users"]))
            SaveTable("Users.dat");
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
