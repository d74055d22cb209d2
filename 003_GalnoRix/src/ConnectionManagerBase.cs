/*
 * Holds the path pieces used to name compound-file streams and a process-wide factory for
 * workspace connections. The static constructor builds the factory once, before the type is first
 * used.
 */
namespace GalnoRix {
    public abstract class ConnectionManagerBase {
        public const string COMPOUND_SOFTWARE_SUFIX = "\\Software"; //compoundFile extention
        public const string COMPOUND_LOCAL_SUFIX = "\\Local"; //compoundFile extention
        public const string COMPOUND_PREFIX = "Application\\SecurConfiguration\\VerStd";

        //Factory for TCCHWorkspaceConnection
        public static TCCHAbstractFactory TheWorkSpaceConnectionFactory;
        public static object TheWorkSpaceConnectionFactoryI;

        static ConnectionManagerBase() {
            TheWorkSpaceConnectionFactory = null;
            TheWorkSpaceConnectionFactoryI = null;

            TraceLog.DeepTrace("LoginManager.pas", "Initialization starts");
            TheWorkSpaceConnectionFactory = new TCCHAbstractFactory();
            TheWorkSpaceConnectionFactoryI = TheWorkSpaceConnectionFactory;
            // Both static fields now refer to the same factory instance. The registered type is
            // what CreateInstance in TCCHConnectionManagerBase asks for by name in the non-UI
            // mode.
            TheWorkSpaceConnectionFactory.RegisterClass(typeof(TCCHWorkspaceConnection));
            TraceLog.DeepTrace("LoginManager.pas", "Initialization ends");
            }

        // Constructeur Protected, on n'autorise que les appels provenant des classes
        // décendantes.
        protected ConnectionManagerBase() {}
        }
    }
