/*
 * Contract for merging MPR files at given paths. It takes progress reporting and a verbose flag
 * bundled as one tuple and returns a MergeCode.
 */
using Zenranix.Modeler.Utility.Progress;
using Zenranix.Modeler.VersionControl.Api;

namespace Zenranix.MelroDex.Merge.Interfaces
{
    public interface IMprsMerger
    {
        MergeCode Execute(MergeSpecificFilePaths mprFilePaths, (IProgressInfo progressInfo, bool verbose) progress);
    }
}
