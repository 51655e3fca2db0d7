// Stand-in for the engine's IAuth implementation (password vault, profile, INI values): it keeps
// its state in memory and answers from it. Each part's calls are in EngineAuth.<Part>.cs.
using Intuit.Dalvevik.Quicken.Interface.App;

namespace QuickenInteropNS
{
    public partial class EngineAuth : IAuth
    {
    }
}
