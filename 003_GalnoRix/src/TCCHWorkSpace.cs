/*
 * Manages named workspaces, each stored as an .ini file in a per-user folder, on top of a shared
 * TCCHSecurConfiguration whose WorkspaceInfo supplies every path. NewWorkspace records the name,
 * creates the folder, writes the name as CurrentWorkspace into the Workspace.dat layer, then
 * starts a fresh user-layer file for it. SelectWorkspace loads an existing .ini into a new layer
 * and hands it to the configuration. getWorkspaces lists the .ini files in a folder, and
 * OtherWorkspaces loads each of them except the current one.
 */
using System;
using ShineOn.Rtl;
using System.IO;

namespace GalnoRix
{
    public class TCCHWorkSpace : ICCHWorkspace
    {
        /// <summary>
        /// Every property and method here reads through this reference, so it must be non-null
        /// before any call.
        /// </summary>
        public TCCHSecurConfiguration FConfiguration = null;
        public ICCHWorkspaceInfo WorkspaceInfo
        {
            get
            {
                ICCHWorkspaceInfo result = FConfiguration.WorkspaceInfo;
                return result;
            }
        }

        public TCCHWorkSpace(TCCHSecurConfiguration aConfiguration)
        {
            FConfiguration = aConfiguration;
        }

        ~TCCHWorkSpace()
        {
            FConfiguration = null;
        }

        public bool DeleteWorkSpace(string aWorkspaceName)
        {
            bool result = true;

            // Copies the current info so the name can change without touching the shared
            // WorkspaceInfo. For example, deleting "Old" while "Main" is current targets
            // <WorkspaceDir>\Old.ini built from the copy.
            ICCHWorkspaceInfo lInfo = new TCCHWorkspaceInfo(WorkspaceInfo);

            // The workspace currently in use is refused here, and false reports the refusal.
            if (WorkspaceInfo.WorkspaceName == aWorkspaceName)
            {
                result = false;
            }
            else
            {

                lInfo.WorkspaceName = aWorkspaceName;

                try
                {
                    // File.Delete does not throw for a missing file, so deleting an absent
                    // workspace still returns true. Only errors such as an invalid path or denied
                    // access give false.
                    File.Delete(lInfo.CurrentWorkspacePath);
                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }

        public bool NewWorkspace(string aWorkspaceName)
        {
            string lPath;
            bool NewWorkspace;
            ICCHBasicSecurity t;
            ICCHBasicSecurity tempObject;
            ICCHUserSecurity userlayer = null;
            ICCHOrganizedSecurity lorg;

            // Sets the name on the shared info first, because the folder creation and
            // CurrentWorkspacePath below are both derived from it.
            FConfiguration.WorkspaceInfo.WorkspaceName = aWorkspaceName;


            //Create Folder.
            FConfiguration.DoWorkspaceNotFound(
                FConfiguration.WorkspaceInfo,
                true);

            //And add to the workspace layer.
            t = FConfiguration.GetSecurityLayerByName("Workspace.dat");
            if (t!= null)
            {
                lorg = t as ICCHOrganizedSecurity;
                // Gives the Workspace.dat layer the info's WorkspacePath only when it has no path
                // yet.
                if (lorg.getPath() == "" && FConfiguration.WorkspaceInfo != null)
                {
                    t.Initialize(FConfiguration.WorkspaceInfo.WorkspacePath);
                }
            }
            t.SetData("Workspace", "CurrentWorkspace", aWorkspaceName);
            // The result of Save decides whether the user layer is set up at all.
            NewWorkspace = t.Save();

            if (NewWorkspace)
            {
                // The user layer is looked up as Local.ini first and Network.ini second. It must
                // also implement ICCHUserSecurity for the workspace to count as created.
                tempObject = FConfiguration.GetSecurityLayerByName("Local.ini");


                //in case
                if (tempObject == null)
                {
                    tempObject = FConfiguration.GetSecurityLayerByName("Network.ini");
                }

                if (tempObject != null)
                {
                    userlayer = tempObject as ICCHUserSecurity;
                }

                NewWorkspace = (tempObject != null && userlayer != null);

                if (NewWorkspace)
                {
                    lPath = WorkspaceInfo.CurrentWorkspacePath;
                    // Removes any existing .ini with this name so the workspace starts empty.
                    // DoFileNotFound may then replace lPath, and the layer is pointed at the
                    // resulting path.
                    if (File.Exists(lPath))
                    {
                        File.Delete(lPath);
                    }

                    FConfiguration.DoFileNotFound(enumFileType.ftUser, ref lPath);
                    userlayer.SetPath(lPath);

                    // Seeds DefaultLanguage from the configuration (default 0) when the user layer
                    // lacks it, so a new workspace keeps the language setting.
                    if (!tempObject.KeyExists("General", "DefaultLanguage"))
                    {
                        tempObject.SetData("General", "DefaultLanguage",
                            FConfiguration.AsInteger("General", "DefaultLanguage", 0).ToString());
                    }

                    tempObject.Save();
                }
            }
            return NewWorkspace;
        }

        public int getWorkspaces(TStringList aListOfWorkspaces)
        {
            // Results are appended to the caller's list, which is not cleared, so the returned
            // count includes any earlier entries.
            getWorkspaces(WorkspaceInfo.WorkspaceDir, aListOfWorkspaces);
            int result = aListOfWorkspaces.Count;
            return result;
        }

        public static int getWorkspaces(string aWorkspaceDir, TStringList aListOfWorkspaces)
        {
            int result;
            int search_attrs;
            TSearchRec sr;
            string wsPath;
            string workSpace;


            sr = default(TSearchRec);

            System.Diagnostics.Debug.Assert(aListOfWorkspaces != null, "input list of workspaces should exists");

            result = 0;

            if (aListOfWorkspaces != null)
            {

                search_attrs = 63;

                wsPath = FileUtils.IncludeTrailingPathDelimiter(aWorkspaceDir);


                // FindFirst returns 0 when at least one file matches, and FindClose runs only on
                // that path.
                if (TSearchRec.FindFirst(wsPath + "*.ini", search_attrs, ref sr) == 0)
                {

                    do
                    {
                        // Entries are full paths, for example <dir>\Main.ini, not bare names.
                        workSpace = wsPath + sr.Name;
                        aListOfWorkspaces.Add(workSpace);

                    } while (TSearchRec.FindNext(ref sr) == 0);
                    TSearchRec.FindClose(ref sr);
                }

                result = aListOfWorkspaces.Count;
            }
            return result;
        }

        public static string GetWorkspaceDir(enumProfileType aProfileType, string aNameSpace)
        {
            string result = "";

            // An empty namespace yields an empty string without querying the shell folder.
            if (aNameSpace.Length > 0)
            {
                string lProfileFolder = "";
                string lDocFolder;

                ShellFolders.ShellGetFolderPath(26, out lDocFolder);

                if (aProfileType == enumProfileType.pLocal)
                {
                    lProfileFolder = "User.LocalApp.Wrk_dir";
                }
                else if (aProfileType == enumProfileType.pNetwork)
                {
                    lProfileFolder = "User.Network.dat.Wrk_dir";
                }
                // Any other profile type leaves the folder name empty, which the assert reports
                // only in debug builds. Path.Combine then returns just the document folder plus
                // the namespace.
                System.Diagnostics.Debug.Assert(lProfileFolder.Length > 0, "ProfileFolder is empty in TCCHWorkspace.GetWorkspaceDir");

                result = Path.Combine(lDocFolder, aNameSpace, lProfileFolder);
            }
            return result;
        }

        public bool getCurrentWorkspaceName(out string aWorkspaceName)
        {
            bool result = false;
            aWorkspaceName = null;
            if (WorkspaceInfo != null)
            {
                // Succeeds only when the current workspace's .ini exists on disk. Otherwise
                // aWorkspaceName stays null and the result is false.
                if (File.Exists(WorkspaceInfo.CurrentWorkspacePath))
                {
                    aWorkspaceName = WorkspaceInfo.WorkspaceName;
                    result = true;
                }
            }
            return result;
        }

        public bool SelectWorkspace(string aFullPathWorkspace)
        {
            bool result;
            string workSpaceName = string.Empty;

            result = false;

            if (aFullPathWorkspace.Length > 0)
            {

                ICCHBasicSecurity workspaceLayer = new TCCHUserSecurity() as ICCHBasicSecurity;

                if (workspaceLayer != null)
                {
                    workspaceLayer.Initialize(aFullPathWorkspace);

                    if (aFullPathWorkspace.Length > 0)
                    {
                        workSpaceName = Path.GetFileNameWithoutExtension(aFullPathWorkspace);
                    }

                    WorkspaceInfo.WorkspaceName = workSpaceName;
                    workspaceLayer.Load();
                    FConfiguration.SetSecurityLayer(workspaceLayer);
                    result = true;
                }
            }
            return result;
        }

        public bool OtherWorkspaces(TInterfaceList aWorkspaceList)
        {
            bool result = false;
            TStringList lList;

            if (System.IO.Directory.Exists(WorkspaceInfo.WorkspaceDir))
            {
                lList = new TStringList();
                this.getWorkspaces(lList);

                int i;
                for (i = 0; i < lList.Count; i++)
                {
                    // Skips the entry whose base name matches the current workspace. With Main
                    // current, for example, only Other.ini and Test.ini would be loaded.
                    if (WorkspaceInfo.WorkspaceName != Path.GetFileNameWithoutExtension(lList.Strings[i]))
                    {
                        // Each list entry from getWorkspaces is already a full .ini path.
                        string file_name = lList.Strings[i];
                        if (System.IO.File.Exists(file_name))
                        {
                            ICCHBasicSecurity layer = new TCCHUserSecurity() as ICCHBasicSecurity;
                            layer.Initialize(file_name);
                            layer.Load();
                            // Each loaded layer is appended to the caller's list, which is not
                            // cleared first.
                            aWorkspaceList.Add(layer as Object);
                        }

                    }
                }

            }
            lList = null;
            return result;
        }
    }
}
