using System;
using System.Data;

namespace Melrilix
{
    /// <summary>
    /// The server database as a typed DataSet: tables Server, Groups and Users with the columns
    /// that TServer, TGroup and TUser read. TSQL keeps each table in an XML file of the server's
    /// Data folder.
    /// </summary>
    public class ServerObject : DataSet
    {
        public ServerObject()
        {
            DataSetName = "ServerObject";
            Tables.Add(NewTable("Server",
                ("Object", typeof(int)), ("Server", typeof(string)), ("AcceptConnection", typeof(bool)),
                ("DefaultLanguage", typeof(string)), ("MinPasswordLength", typeof(int)), ("MaxPasswordAge", typeof(int)),
                ("AccountThreshold", typeof(int)), ("AccountLockoutDuration", typeof(int)),
                ("AdminAccountLockoutDuration", typeof(int)), ("AllowSavePassword", typeof(bool)),
                ("VersionMajor", typeof(int)), ("VersionMinor", typeof(int)), ("VersionString", typeof(int)),
                ("Impersonate_User", typeof(string)), ("Impersonate_Domain", typeof(string)),
                ("Impersonate_Password", typeof(string)), ("EditedBy", typeof(string)), ("ActivationKey", typeof(string))));
            Tables.Add(NewTable("Groups",
                ("Object", typeof(int)), ("Group", typeof(int)), ("DisplayName", typeof(string)), ("Level", typeof(int)),
                ("LocalProfil", typeof(bool)), ("Description", typeof(string)), ("InstallerCommand", typeof(string)),
                ("EditedBy", typeof(string))));
            // A new group gets the next id, as the database's auto-increment column gave it.
            DataColumn groupId = Tables["Groups"].Columns["Group"];
            groupId.AutoIncrement = true;
            groupId.AutoIncrementSeed = 1;
            Tables.Add(NewTable("Users",
                ("Object", typeof(int)), ("User", typeof(string)), ("Group", typeof(int)), ("Fisrt_Name", typeof(string)),
                ("Last_Name", typeof(string)), ("Email", typeof(string)), ("Password", typeof(string)),
                ("ChangePasswordAtNextLogon", typeof(bool)), ("CannotChangePassword", typeof(bool)),
                ("Disabled", typeof(bool)), ("LockedOut", typeof(DateTime)), ("PasswordChangedAt", typeof(DateTime)),
                ("EditedBy", typeof(string))));
        }

        private static DataTable NewTable(string name, params (string Name, Type Type)[] columns)
        {
            var table = new DataTable(name);
            foreach (var column in columns)
                table.Columns.Add(column.Name, column.Type);
            return table;
        }
    }
}
