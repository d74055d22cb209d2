/*
 * Declares an empty class with only a do-nothing parameterless constructor.
 */
namespace inInteractiveLogon.Units
{
    public class inInteractiveLogon
    {
        public inInteractiveLogon()
        {
        }
    }
}
