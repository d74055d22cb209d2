/*
 * Declares the group collection, located by integer key or name.
 */
using System;

namespace GalnoRix
{
    public interface IGroups : IServerGroupItem
    {
        bool Locate(int aKey);
        bool LocateByName(String aGroupName);
        bool RecreateTable();
    }
}
