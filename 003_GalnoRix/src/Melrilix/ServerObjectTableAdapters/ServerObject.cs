/*
 * Declares an empty ServerObject class with no members or behavior.
 */
namespace Melrilix.ServerObjectTableAdapters {
    public class ServerObject {
    }
}
