// Stand-in for the native engine's managed-to-native wrapper: it keeps in memory what the managed
// parts tell it and answers from that state. Each part's calls are in CQWAppManager.<Part>.cs.
using Intuit.Dalvevik.Quicken.Capabilities.App;

namespace QuickenInteropNS
{
    public partial class CQWAppManager : IQWAppManager
    {
        private static CQWAppManager myInstance;

        public CQWAppManager()
        {
        }

        public static CQWAppManager Instance()
        {
            if (null == myInstance)
            {
                myInstance = new CQWAppManager();
            }
            return myInstance;
        }
    }
}
