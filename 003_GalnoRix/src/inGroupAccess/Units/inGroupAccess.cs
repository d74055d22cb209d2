/*
 * Declares an empty inGroupAccess class with no members or behavior.
 */
namespace inGroupAccess.Units {
    public class inGroupAccess {
    }
}
