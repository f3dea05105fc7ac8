using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Microflows;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Storage.Logging;

namespace Zenranix.MelroDex.UpdateWidgets
{
    interface IRenameDesignPropertiesRunner
    {
        int Run(RenameDesignPropertiesOptions options);
    }
}
