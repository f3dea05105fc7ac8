/*
 * Entry contract of the toolset: ProcessArguments takes the raw command-line argument array and
 * returns the process exit code.
 */
using Zenranix.Common;
using Zenranix.CommandLine.Shared;
using Zenranix.MelroDex.Logging;
using Zenranix.MelroDex.Create;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.VersionControl.Api;

namespace Zenranix.MelroDex
{
    public interface IMelroDex
    {
        int ProcessArguments(string[] commandLineArgs);
    }
}
