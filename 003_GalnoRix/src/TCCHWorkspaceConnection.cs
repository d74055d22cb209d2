/*
 * Reads the current workspace name from the workspace file's Workspace/CurrentWorkspace entry and
 * checks that the path built for that name exists on disk. If it exists, the name goes into aParam
 * and true is returned. If not, aParam's name and the stored entry are both cleared, the file is
 * saved and false is returned. An empty stored name returns true and leaves aParam alone.
 */
using CCHSDKSharedObjectModel;

namespace GalnoRix
{
    public class TCCHWorkspaceConnection : ICCHWorkspaceConnection
    {
        public bool GetCurrentWorkspacePath(ICCHBasicSecurity aWorkspaceFile, ICCHWorkspaceInfo aParam)
        {
            bool tmpResult;
            ICCHWorkspaceInfo tmpWorkspaceInfo;
            string tmpCurrentWorkspaceName = string.Empty;

            tmpResult = true;
            tmpWorkspaceInfo = new TCCHWorkspaceInfo(aParam);

            aWorkspaceFile.GetData("Workspace", "CurrentWorkspace", ref tmpCurrentWorkspaceName);
            tmpWorkspaceInfo.WorkspaceName = tmpCurrentWorkspaceName;

            if (tmpCurrentWorkspaceName != "")
            {
                if (System.IO.File.Exists(tmpWorkspaceInfo.CurrentWorkspacePath))
                {
                    aParam.WorkspaceName = tmpCurrentWorkspaceName;
                }
                else
                {
                    aParam.WorkspaceName = "";
                    aWorkspaceFile.SetData("Workspace", "CurrentWorkspace", "");
                    aWorkspaceFile.Save();
                    tmpResult = false;
                }
            }
            return tmpResult;
        }
    }
}
