/*
 * Contract for passing command-line arguments to an already-running instance.
 */
using System;
using System.Collections.Generic;

namespace DRAVANIX.Client
{
    public interface ISingleInstanceApp
    {
        Boolean SignalExternalCommandLineArgs(IList<String> args);
    }
}
