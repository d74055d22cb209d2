namespace GalnoRix
{
    /// <summary>
    /// Returning true means the workspace path was resolved into paramWorkspace.
    /// </summary>
    public delegate bool OnGetWorkspacePath(ICCHBasicSecurity workspaceData, ICCHWorkspaceInfo paramWorkspace);
    /// <summary>
    /// aForceCreation asks for the missing workspace to be created rather than reported.
    /// </summary>
    public delegate void OnWorkspaceNotFoundDelegate(ICCHWorkspaceInfo workspaceinfo, bool aForceCreation);

    /// <summary>
    /// Read-only lookup of the current workspace path; it has no way to set a path.
    /// </summary>
    public interface ICCHWorkspaceConnection
    {
        /// <summary>
        /// Do not use this interface to do real connections
        /// It hasn't any set path method because ICCHWorkspaceInfo is locked to VBScript type
        /// Use ICCHWorkspaceInfo in Pascal Object for real management
        /// </summary>
        bool GetCurrentWorkspacePath(ICCHBasicSecurity aWorkspaceFile, ICCHWorkspaceInfo aParam);
    }

    public interface ICCHWorkspaceConnectionFactoryItem
    {
        bool        GetCurrentWorkspaceName();
    }
}
