/*
 * Options shared by package exports: the target file and the package directory.
 */
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.MelroDex.Package
{
    public interface IPackageOptions
    {
        string TargetFile { get; }
        string PackageDir { get; }
    }
}
