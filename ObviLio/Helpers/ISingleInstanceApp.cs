using System.Collections.Generic;

namespace ObviLio.Helpers
{
    /// <summary>
    /// An application that takes the arguments of a later start of the program.
    /// </summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
