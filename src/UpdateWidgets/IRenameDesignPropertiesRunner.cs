/*
 * Contract for renaming design properties from parsed options, returning an exit code.
 */
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Projects;

namespace Zenranix.MelroDex.UpdateWidgets
{
    interface IRenameDesignPropertiesRunner
    {
        int Run(RenameDesignPropertiesOptions options);
    }
}
