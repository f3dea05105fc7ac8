/*
 * Contract for comparing the versions of base and mine projects, returning a Result rather than
 * throwing.
 */
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.MelroDex.Logging;

namespace Zenranix.MelroDex.Merge.Interfaces
{
    public interface IVersionChecker
    {
        Result CheckVersion(string baseProjectPath, string mineProjectPath);
    }
}
