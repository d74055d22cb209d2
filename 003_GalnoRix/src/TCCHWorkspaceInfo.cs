/*
 * Holds the values that locate a user's workspace files and derives the paths from them. Root
 * path, user name and mode are fixed at construction, while the workspace name, language and
 * temporary workspace can change later. The folder, Workspace.dat path and current .ini path are
 * recomputed on every read, so changing WorkspaceName changes CurrentWorkspacePath at once. The
 * copy constructor lets callers vary the name on a separate object without affecting the original.
 */
using GalnoRix;

namespace GalnoRix
{
    public class TCCHWorkspaceInfo : ICCHWorkspaceInfo
    {
        public string RootPath
        {
            get
            {

                string result = FRootPath;
                return result;
            }
        }

        public string UserName
        {
            get
            {

                string result = FUserName;
                return result;
            }
        }

        public string Mode
        {

            get
            {

                string result = FMode;
                return result;
            }
        }

        public string WorkspaceName
        {
            get
            {
                string result = FWorkspaceName;
                return result;
            }

            set
            {
                FWorkspaceName = value;
            }
        }

        public string DefaultPath
        {
            get
            {
                string result = FDefaultPath;
                return result;
            }
        }

        public string WorkspaceDir
        {
            get
            {
                // Builds <root>\<user>.<mode>.Wrk_dir. For example, root C:\Data, user User1 and
                // mode Local give C:\Data\User1.Local.Wrk_dir.
                string result = FileUtils.IncludeTrailingPathDelimiter(RootPath) + UserName + "." + Mode + ".Wrk_dir";
                return result;
            }
        }

        public string WorkspacePath
        {
            get
            {
                // Uses the same prefix as WorkspaceDir but ends in .Workspace.dat, so this file
                // sits beside the workspace folder, not inside it.
                string result = FileUtils.IncludeTrailingPathDelimiter(RootPath) + UserName + "." + Mode + ".Workspace.dat";
                return result;
            }
        }

        public string CurrentWorkspacePath
        {
            get
            {
                // Continuing the example, workspace Main gives
                // C:\Data\User1.Local.Wrk_dir\Main.ini. An empty name yields a file called just
                // ".ini" in that folder.
                string result = FileUtils.IncludeTrailingPathDelimiter(WorkspaceDir) + FWorkspaceName + ".ini";
                return result;
            }
        }
        public eLanguage Language
        {
            get
            {
                eLanguage result = FLanguage;
                return result;
            }

            set
            {
                FLanguage = value;
            }
        }

        public ICCHWorkspace TempWorkspace
        {
            get
            {
                ICCHWorkspace result = FTempWorkspace;
                return result;
            }

            set
            {
                FTempWorkspace = value;
            }
        }


        private string FRootPath = string.Empty;
        private string FUserName = string.Empty;
        private string FMode = string.Empty;
        private string FWorkspaceName = string.Empty;
        private string FDefaultPath = string.Empty;
        private eLanguage FLanguage;
        private ICCHWorkspace FTempWorkspace = null;

        /// <summary>
        /// Stores all arguments as given without checks; the workspace name goes straight to the
        /// field because no protected setter exists for it.
        /// </summary>
        public TCCHWorkspaceInfo(string aRootPath, string aUserName, string aMode, string aWorkspaceName, string aDefaultPath)
        {
            setRootPath(aRootPath);
            setUserName(aUserName);
            setMode(aMode);
            FWorkspaceName = aWorkspaceName;
            setDefaultPath(aDefaultPath);
        }

        protected void setDefaultPath(string aDefaultPath)
        {
            FDefaultPath = aDefaultPath;
        }

        protected void setMode(string aMode)
        {
            FMode = aMode;
        }

        protected void setRootPath(string aPath)
        {
            FRootPath = aPath;
        }

        protected void setUserName(string aName)
        {
            FUserName = aName;
        }

        /// <summary>
        /// Copies the five string values only. Language and TempWorkspace start at their defaults
        /// in the copy.
        /// </summary>
        public TCCHWorkspaceInfo(ICCHWorkspaceInfo aInfo)
            : this(aInfo.RootPath, aInfo.UserName, aInfo.Mode, aInfo.WorkspaceName, aInfo.DefaultPath)
        {
        }
    }
}
