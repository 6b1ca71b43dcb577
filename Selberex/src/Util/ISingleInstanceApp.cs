using System.Collections.Generic;

namespace Selberex.Util
{
    /// <summary>
    /// An application that takes over the command line of later launches.
    /// </summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
