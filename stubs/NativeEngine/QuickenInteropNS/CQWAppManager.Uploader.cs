// Stand-in for the engine call of the usage tracker (QWClientUploader): the engine's own
// instrumentation switch, from its state file.
using InsideQuicken;

namespace QuickenInteropNS
{
    public partial class CQWAppManager
    {
        public bool IsInstrumentationEnabled()
        {
            return QMenu.Flag("IsInstrumentationEnabled");
        }
    }
}
