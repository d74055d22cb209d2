/*
 * Declares an empty class with only a do-nothing parameterless constructor.
 */
namespace IUnlockCodeAccessor.Units
{
    public class IUnlockCodeAccessor
    {
        public IUnlockCodeAccessor()
        {
        }
    }
}
