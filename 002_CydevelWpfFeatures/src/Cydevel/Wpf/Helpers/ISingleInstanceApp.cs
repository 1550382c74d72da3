/*
 * Contract for handing a list of argument strings to an application, which returns a bool.
 */
using System.Collections.Generic;

namespace Cydevel.Wpf.Helpers
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
