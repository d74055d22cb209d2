/*
 * Declares a covariant source that hands out an IIterator over its items.
 */
namespace GalnoRix
{
    public interface IIterable<out T>
    {
        IIterator<T> GetIterator();
    }
}
