// Stand-in for ShineOn (the Delphi RTL for .NET, not served here): namespaces that GalnoRix
// imports but takes nothing from. A namespace exists in an assembly only through a type in it.
namespace ShineOn.Rtl.Compatibility
{
    internal static class NamespaceMarker { }
}

namespace ShineOn.Delphi
{
    internal static class NamespaceMarker { }
}

namespace ShineOn.Rtl.Data.SQLite
{
    internal static class NamespaceMarker { }
}
