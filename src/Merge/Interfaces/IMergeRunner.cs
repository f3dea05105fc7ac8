using Zenranix.CommandLine.Shared;
using Zenranix.Common;
using Zenranix.Modeler.Logging;
using Zenranix.MelroDex.Logging;
using Zenranix.MelroDex.Merge.Steps;
using Zenranix.Modeler.Utility.RunWithTime;

namespace Zenranix.MelroDex.Merge.Interfaces
{
    interface IMergeRunner
    {
        int Run(MergeOptions options);
    }
}
