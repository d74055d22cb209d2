/*
 * Describes a workspace location as read-only path and user strings. The workspace name, language
 * and a temporary ICCHWorkspace are its only settable members.
 */
namespace GalnoRix
{
    public interface ICCHWorkspaceInfo
    {
        string RootPath { get; }
        string UserName { get; }
        string Mode { get; }
        string WorkspaceName { get; set; }
        string DefaultPath { get; }
        string WorkspaceDir { get; }
        string WorkspacePath { get; }
        string CurrentWorkspacePath { get; }
        eLanguage Language { get; set; }
        ICCHWorkspace TempWorkspace { get; set; }
    }
}
