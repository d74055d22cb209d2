/*
 * Wraps the groups table as a collection. The constructor opens a query on the database's
 * Groups.dat, and First, Next and IsDone walk it through the shared cursor. CurrentItem hands out
 * a fresh TGroup bound to that cursor. Locate positions the cursor by group number or display
 * name, and Insert puts default values on new rows.
 */
using System;
using System.Diagnostics;
using ShineOn.Rtl;

namespace GalnoRix
{
    public class TGroups : TServerGroupItem, IGroups
    {
		private ICCHResMan FResMan = null;
		public ICCHResMan ResMan
		{
			get { return FResMan; }
			set { FResMan = value; }
		}
		private bool FModeConvert = false;

		public TGroups(IServer aOwner, String aDatabaseName, bool aModeConvert) : base(aOwner, aDatabaseName)
		{
			FModeConvert = aModeConvert;
			// The SQL quotes the file path, which is built from the server path and the database
			// name.
			Table.SQL.Add("Select * from \"" + Server.GetPath() + DatabaseName + @"\Groups.dat" + "\"");
			Open();
		}

		~TGroups()
		{
			FResMan = null;
		}

		public bool RecreateTable()
		{
			bool result = true;
			try
			{
			Table.Close();
			Server.ExecuteSQLNewServer(@"Application\Network\Table2", "Data");
			Table.Open();
			}
			catch (Exception E)
			{
				// Any failure returns false; Debug.Assert reports the message only in debug
				// builds.
				result = false;
				Debug.Assert(false, "TGroups.RecreateTable exception: " + E.Message);
			}
			return result;
		}

		public override Object CurrentItem()
		{
			Object result;
			// Each call builds a new TGroup over the same Table and passes ResMan along, because
			// its configurations need it.
			TGroup Group = new TGroup(Server, DatabaseName, Table, FModeConvert);
			Group.ResMan = FResMan;
			result = Group;
			return result;
		}

		public void First()
		{
			Table.First();
		}

		public override bool Insert()
		{
			bool result;
			try
			{
			result = base.Insert();
			// After the base insert, the new row gets Object 1 and Level 2, written to the row
			// that call made current.
			Table.FieldByName("Object").AsInteger = 1;
			Table.FieldByName("Level").AsInteger = 2;
			}
			catch (Exception e)
			{
				if (MELRILIXException.MELRILIXShouldReRaise(e))
					throw;
				result = false;
			}
			return result;
		}

		public bool IsDone()
		{
			return Table.Eof;
		}

		public override String Key()
		{
			return Table.FieldByName("Group").AsInteger.ToString();
		}

		public virtual bool Locate(int aKey)
		{
			return Locate(aKey.ToString());
		}

		public bool LocateByName(String aGroupName)
		{
			return Table.Locate("DisplayName", new Object[] { aGroupName }, new ETLocateOption[1]);
		}

		public override bool Locate(String aKey)
		{
			// A non-numeric key becomes -1: "12" finds group 12, while "abc" searches for -1.
			int key = SysUtils.StrToIntDef(aKey, -1);
			return Table.Locate("Group", new Object[] { key }, new ETLocateOption[1]);
		}

		public void Next()
		{
			Table.Next();
		}

		public bool pasteQuery(Object obj, ref bool allow)
		{
			bool result = true;
			try
			{
			if (obj is IUser)
			{
				IUser user = (IUser)obj;
				// Looks up the name with a user collection created with group -1, and creates the
				// dropped user there only if that name isn't found. Allow is never set to true
				// here, so on success it keeps the caller's value.
				IUsers users = new TUsers(Server, DatabaseName, -1);
				if (!users.Locate(user.GetName()))
				{
					users.Insert();
					IUser User = (IUser)users.CurrentItem();
					User.Edit();
					User.SetName(user.GetName());
					User.SetFirst_Name(user.GetFisrt_Name());
					User.SetLast_Name(user.GetLast_Name());
					User.Post();
				}
				else
					allow = false;
			}
			else
				allow = false;
			}
			catch (Exception e)
			{
				if (MELRILIXException.MELRILIXShouldReRaise(e))
					throw;
				allow = false;
				result = false;
			}
			return result;
		}
    }
}
