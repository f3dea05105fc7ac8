// Stand-in for Zenranix Studio Pro's modeler: managed Java dependencies (Zenranix.Modeler.Core.Jdm, Zenranix.Modeler.Deployment.Jdm).
// Studio Pro resolves them with Gradle; here they come from the local Maven repository ($ZENRANIX_MAVEN_REPO, default
// ~/.m2/repository) as group/as/path/artifact/version/artifact-version.jar; a missing one is an error naming it.
using System.Text.RegularExpressions;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Core.Jdm;
using Zenranix.Modeler.Utility;

namespace Zenranix.Modeler.Core.Jdm
{
    public interface IJarResolver
    {
        /// <summary>Copies the jars of the dependencies (`implementation("group:artifact:version")` lines) into the open project's vendorlib/.</summary>
        Result<string[], Exception> ResolveDependencies(IList<string> dependencies);
    }
}

namespace Zenranix.Modeler.Deployment.Jdm
{
    public interface IModuleJarResolver
    {
        /// <summary>The jar files of the module's managed dependencies.</summary>
        Result<string[], Exception> ResolveDependencies(IModule module);
        void Cleanup();
    }

    [Service]
    public class JarResolver : IJarResolver, IModuleJarResolver
    {
        private readonly IFileSystem fileSystem;
        private readonly IProjectManager projectManager;

        public JarResolver(IFileSystem fileSystem, IProjectManager projectManager)
        {
            this.fileSystem = fileSystem;
            this.projectManager = projectManager;
        }

        public Result<string[], Exception> ResolveDependencies(IList<string> dependencies)
        {
            var jars = Locate(dependencies.Select(d => Regex.Match(d, "\"([^\"]*)\"").Groups[1].Value));
            if (jars.IsError)
            {
                return jars;
            }
            var vendorlib = Path.Combine(projectManager.Project.ProjectDir, "vendorlib");
            fileSystem.CreateDirectory(vendorlib);
            return jars.OkValue.Select(jar =>
            {
                var target = Path.Combine(vendorlib, Path.GetFileName(jar));
                fileSystem.CopyFile(jar, target);
                return target;
            }).ToArray();
        }

        public Result<string[], Exception> ResolveDependencies(IModule module) =>
            Locate((module.ModuleSettings?.JarDependencies ?? []).Select(d => $"{d.GroupId}:{d.ArtifactId}:{d.Version}"));

        /// <summary>The jars are read in place from the repository: nothing to clean up.</summary>
        public void Cleanup()
        {
        }

        private static Result<string[], Exception> Locate(IEnumerable<string> coordinates)
        {
            var repository = Environment.GetEnvironmentVariable("ZENRANIX_MAVEN_REPO")
                             ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".m2", "repository");
            var jars = new List<string>();
            foreach (var coordinate in coordinates)
            {
                var parts = coordinate.Split(':');
                if (parts.Length != 3 || parts.Any(string.IsNullOrWhiteSpace))
                {
                    return new ArgumentException($"'{coordinate}' is not a dependency of the form group:artifact:version.");
                }
                var jar = Path.Combine(repository, Path.Combine(parts[0].Split('.')), parts[1], parts[2], $"{parts[1]}-{parts[2]}.jar");
                if (!File.Exists(jar))
                {
                    return new DependencySynchronizationException($"Could not resolve the dependency {coordinate}: {jar} is not in the local Maven repository.");
                }
                jars.Add(jar);
            }
            return jars.ToArray();
        }
    }
}
