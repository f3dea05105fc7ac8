// Stand-in for Zenranix Studio Pro's modeler: finds the code actions of a module whose source file is missing
// from the app folder (Zenranix.Modeler.Dependencies).
using Zenranix.Modeler.CodeActions;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;

namespace Zenranix.Modeler.Dependencies
{
    public interface IActionsWithMissingFilesFinder
    {
        IEnumerable<StorageUnit> GetActionsWithMissingFiles(IModule module);

        /// <summary>The actions, and the kinds they are of as text ("Java", "Java and JavaScript").</summary>
        (IEnumerable<StorageUnit> Actions, string Pluralized) GetActionsAndSourcesWithMissingFiles(IModule module);
    }

    [Service]
    public class ActionsWithMissingFilesFinder(IFileSystem fileSystem) : IActionsWithMissingFilesFinder
    {
        public IEnumerable<StorageUnit> GetActionsWithMissingFiles(IModule module) =>
            GetActionsAndSourcesWithMissingFiles(module).Actions;

        public (IEnumerable<StorageUnit> Actions, string Pluralized) GetActionsAndSourcesWithMissingFiles(IModule module)
        {
            var project = module.GetProject();
            var missing = CodeActionKind.All
                .Select(kind => (kind, actions: kind.GetActions(module)
                    .Where(a => !fileSystem.FileExists(project.ToAbsolutePath(kind.GetRelativePath(module, a)))).ToList()))
                .Where(k => k.actions.Any())
                .ToList();
            return (missing.SelectMany(k => k.actions).ToList(), string.Join(" and ", missing.Select(k => k.kind.Label)));
        }
    }
}
