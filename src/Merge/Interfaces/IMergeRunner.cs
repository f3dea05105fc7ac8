/*
 * Contract for running a merge from parsed merge options and returning an exit code.
 */
using Zenranix.CommandLine.Shared;
using Zenranix.Common;
using Zenranix.MelroDex.Logging;
using Zenranix.MelroDex.Merge.Steps;

namespace Zenranix.MelroDex.Merge.Interfaces
{
    interface IMergeRunner
    {
        int Run(MergeOptions options);
    }
}
