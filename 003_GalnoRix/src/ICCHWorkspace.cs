/*
 * Declares named workspace operations: create, delete and select. It also lists names into a
 * TStringList and reads the current name through an out parameter.
 */
using ShineOn.Rtl;
using System;

namespace GalnoRix
{
    public interface ICCHWorkspace
    {
        bool DeleteWorkSpace(String aWorkspaceName);
        bool NewWorkspace(String aWorkspaceName);
        bool SelectWorkspace(String aDefaultWorkspace);
        int getWorkspaces(TStringList aListOfWorkspaces);
        bool getCurrentWorkspaceName(out String aWorkspaceName);
        bool OtherWorkspaces(TInterfaceList aWorkspaceList);
    }
}
