/*
 * Contract for importing a module from parsed options and returning an exit code. The alias pins
 * ModuleImportOptions to this namespace's type, so a same-named type from another imported
 * namespace cannot be picked instead.
 */
using Zenranix.CommandLine.Shared;
using Zenranix.MelroDex.Logging;
using Zenranix.MelroDex.Module.Version;
using ModuleImportOptions = Zenranix.MelroDex.ModuleImport.ModuleImportOptions;

namespace Zenranix.MelroDex.ModuleImport
{
    interface IModuleImportRunner
    {
        int Run(ModuleImportOptions moduleImportOptions);
    }
}
