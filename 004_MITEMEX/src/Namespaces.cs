// Namespaces that the program's files import; their types live elsewhere in the program.
namespace MITEMEX.Configuration { }
namespace MITEMEX.Helpers { }
namespace MITEMEX.Localization.Service { }
namespace MITEMEX.Utilities.Logging { }
