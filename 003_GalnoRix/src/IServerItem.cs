/*
 * Declares the link from any server item back to its IServer.
 */
namespace GalnoRix
{
	public interface IServerItem
	{
		IServer Server { get; }
	}
}
