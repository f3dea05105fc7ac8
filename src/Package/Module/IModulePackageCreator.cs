/*
 * Declares the contract for writing a module's package file and reporting whether the export
 * happened.
 */
using Zenranix.Modeler.Core;

namespace Zenranix.MelroDex.Package.Module
{
    public interface IModulePackageCreator
    {
        bool Create(IModule module, string packageFilePath, CreateModulePackageOptions packageOptions);
    }
}
