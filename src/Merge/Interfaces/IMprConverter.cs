/*
 * Contract for converting an MPR file at a path, reporting progress and returning success.
 */
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.MelroDex.Merge.Interfaces
{
    public interface IMprConverter
    {
        bool Convert(string mprFilePath, IProgressInfo progressInfo);
    }
}
