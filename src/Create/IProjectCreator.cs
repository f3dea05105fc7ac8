/*
 * Contract for creating a project from parsed creation options and returning an exit code for the
 * command line.
 */
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Core;
using Zenranix.MelroDex.Logging;
using Zenranix.Modeler.Packages.Metadata;
using Zenranix.Common;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.VersionControl.Api;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Create
{
    public interface IProjectCreator
    {
        int Create(CreateProjectOptions createProjectOptions);
    }
}
