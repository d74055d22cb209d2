/*
 * Gives the two sort directions: ascending 0, descending 1.
 */
namespace GalnoRix
{
    public enum eSortDirection
    {
        sAscending, sDescending
    }
}
