/*
 * Declares the user collection, adding delete to IServerGroupItem.
 */
namespace GalnoRix
{
    public interface IUsers : IServerGroupItem
    {
        bool delete();
    }
}
