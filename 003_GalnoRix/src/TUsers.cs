using System;
using System.Linq;

namespace GalnoRix
{
  public class TUsers : TServerGroupItem, IUsers
  {
    private Int32 FGroup = 0;

    public TUsers(IServer aOwner, string aDatabaseName, Int32 aGroup)
      : base(aOwner, aDatabaseName)
    {
      FGroup = aGroup;
      // The file path is quoted because the server path may contain spaces.
      string Query = "Select * from " + "\"" + Server.GetPath() + aDatabaseName + @"\" + "Users.dat" + "\"";
      // A group of -1 selects every user; any other value filters the query on that group.
      if (FGroup == -1)
        Table.SQL.Add(Query + ";");
      else
        Table.SQL.Add(Query + " where Group =" + aGroup.ToString() + ";");
      Open();
      
    }

    public override Object CurrentItem()
    {
      // The new TUser shares this Table and captures the row that is current when it is created.
      IUser Result = new TUser(Server, DatabaseName, Table);
      return Result;
    }

    /// <summary>
    /// Deletes every row the query returned. The return value is false on a swallowed error.
    /// </summary>
    public  Boolean delete()
    {
      Boolean HResult = true;
        try
        {
            Table.First();
          while (Table.Eof == false)
          {
            Table.Delete();
          }
        }
        catch(System.Exception e)
        {
            if (MELRILIXException.MELRILIXShouldReRaise(e))
            {
                throw e;
            }
            HResult = false;
        }

        return HResult;
			}

    ~TUsers()
    {
    }

    /// <summary>
    /// New rows are stamped with object type 4 and this list's group.
    /// </summary>
    public override Boolean Insert()
    {
      Boolean HResult;
        try
        {
            HResult = base.Insert();
          Table.FieldByName("Object").AsInteger = 4;
          Table.FieldByName("Group").AsInteger = FGroup;
        }
        catch(System.Exception e)
        {
            if (MELRILIXException.MELRILIXShouldReRaise(e))
            {
                throw e;
            }
            HResult =false;
        }
        return HResult;
    }
    
    public override string Key()
    {
      return Table.FieldByName("User").AsString;      
    }

    public override Boolean Locate(string aKey)
    {  
      // We need to Refresh the table since the search is executed based on the query.
      // Since a user can been created behind the scene(without the possibility to refrah the query)
      // we need to refresh it to allow a locate on an item just created
      Table.Refresh();
      return Table.Locate("User;", new object[] { aKey }, new ETLocateOption[1]);      
    }

     /// <summary>
     /// Always refuses the paste.
     /// </summary>
     public void pasteQuery(object obj, ref bool allow)
        {
            allow = false;
        }
  }
}
