/*
 * Base type for server-bound objects: it keeps the owning IServer, which anyone can read but only
 * subclasses can replace.
 */
namespace GalnoRix
{
    public class TServerItem : IServerItem
    {
        protected IServer FServer = null;

        public TServerItem(IServer aOwner)
        {
            FServer = aOwner;
        }
        ~TServerItem()
        {
            FServer = null;
        }


        public IServer Server
        {
            get { return FServer; }
            protected set { FServer = value; }
        }
    }
}
