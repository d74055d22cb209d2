namespace MITEMEX.Data
{
    public abstract class Singleton<T> where T : class, new()
    {
        private static T _instance;
        private static readonly object InstanceLock = new object();

        //Make this thread safe.
        public static T GetInstance()
        {
            // The lock makes concurrent first calls share a single instance, since T must have a
            // public constructor that anyone could call.
            lock (InstanceLock)
            {
                _instance ??= new T();
                return _instance;
            }
        }

        //No instantiation outside of this class.
        protected Singleton() {}
    }
}
