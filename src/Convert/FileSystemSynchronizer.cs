/*
 * Writes a project's model out to its files on disk. It builds a process with a synchronize step,
 * taken from the file system plugin registry in export mode, and runs that process against the
 * terminal.
 */
namespace Zenranix.MelroDex.Convert;

using Zenranix.CommandLine.Shared;
using Zenranix.CommandLine.Shared.Progress;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Main.FileSystems;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

[Service]
internal class FileSystemSynchronizer : IFileSystemSynchronizer
{
    private readonly IFileSystemPluginRegistry fileSystemPluginRegistry;
    private readonly ITerminal terminal;

    public FileSystemSynchronizer(IFileSystemPluginRegistry fileSystemPluginRegistry, ITerminal terminal)
    {
        this.fileSystemPluginRegistry = fileSystemPluginRegistry;
        this.terminal = terminal;
    }

    public void SynchronizeFileSystem(IProject project)
    {
        var process = new Process("Synchronize File System", true);

        // The step receives the project through a lambda that returns the captured instance.
        this.fileSystemPluginRegistry.AddSynchronizeStep(process, () => project, SynchronizeMode.Export);

        // Error messages from the run are muted in the runner's terminal output.
        new ProcessRunner(process, this.terminal, muteErrorMessages: true).Run();
    }
}
