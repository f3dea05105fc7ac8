// Stand-in for Zenranix Studio Pro's modeler: saving a whole project (Zenranix.Modeler.Operations).
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.Modeler.Operations
{
    public interface IProjectSaver
    {
        Result SaveProject(IProject project, string filePath, DatabaseFormat format, IEnumerable<IStorageUnit> criticalDocuments = null, IProgressInfo progress = null);
    }

    [Service]
    public class ProjectSaver : IProjectSaver
    {
        private readonly FileSystem fileSystem;

        public ProjectSaver(FileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        /// <summary>Writes every unit of the project as a new MPR at the path, at the project's (converted) version.</summary>
        public Result SaveProject(IProject project, string filePath, DatabaseFormat format, IEnumerable<IStorageUnit> criticalDocuments = null, IProgressInfo progress = null)
        {
            try
            {
                var p = (Project)project;
                MprFile.Create(fileSystem.Allowed(filePath), p.Metadata with { FormatVersion = format }, p.Units.Select(u => u.ToRecord()).ToList());
                return Result.Success();
            }
            catch (Exception e)
            {
                return Result.Failure(e);
            }
        }
    }
}
