/*
 * Declares an empty class with only a do-nothing parameterless constructor.
 */
namespace inStorage.Units
{
    public class inStorage
    {
        public inStorage()
        {
        }
    }
}
