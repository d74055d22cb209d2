/*
 * Implements the factory item interface with a name query that returns true and does nothing else.
 */
using CCHSDKSharedObjectModel;

namespace GalnoRix
{
    public class TCCHWorkspaceConnectionFactoryItem : ICCHWorkspaceConnectionFactoryItem
    {
        //return boolean
        public bool GetCurrentWorkspaceName()
        {
            return true;
        }
    }
}
