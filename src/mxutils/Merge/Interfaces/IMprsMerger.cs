using Zenranix.Modeler.Logging;
using Zenranix.Modeler.Utility.Progress;
using Zenranix.Modeler.VersionControl.Api;

namespace Zenranix.MelroDex.Merge.Interfaces
{
    public interface IMprsMerger
    {
        MergeCode Execute(MergeSpecificFilePaths mprFilePaths, (IProgressInfo Progress, bool isHeadless) progress);
    }
}
