// Stand-in for Zenranix Studio Pro's modeler: its git service (Zenranix.Modeler.VersionControl.Git), through the
// `git` command line: the three commits of a merge are checked out as detached worktrees in a temporary folder.
using System.Diagnostics;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.VersionControl.Api;
using Zenranix.Modeler.VersionControl.Api.Operations.Errors;

namespace Zenranix.Modeler.VersionControl.Api.Operations.Errors
{
    public record VersionControlError(string ErrorMessage, string ErrorDetails);
}

namespace Zenranix.Modeler.VersionControl.Git
{
    /// <summary>A file that differs from the checked-out commit; new files (staged or untracked) count as added.</summary>
    public record FileChange(string FullPath, bool IsAdded, bool IsDeleted);

    public interface IGitRepositoryService
    {
        Result<MergeSpecificFilePaths, VersionControlError> SaveMprsFor(string workingDir, string mprFileName, string commitBase, string commitMine, string commitTheirs);
        Result<IList<FileChange>, VersionControlError> GetChangesOnDisk(string directory);
        void WorktreeRemove(string workingDir, string worktreePath);
    }

    [Service]
    public class GitRepositoryService : IGitRepositoryService
    {
        private readonly IFileSystem fileSystem;

        public GitRepositoryService(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public Result<MergeSpecificFilePaths, VersionControlError> SaveMprsFor(string workingDir, string mprFileName, string commitBase, string commitMine, string commitTheirs)
        {
            if (string.IsNullOrEmpty(mprFileName))
            {
                return new VersionControlError("No MPR file found.", $"'{workingDir}' holds no .mpr file.");
            }
            var root = Path.Combine(Path.GetTempPath(), "mx-git-merge-" + Guid.NewGuid().ToString("N"));
            var worktrees = new List<string>();
            try
            {
                var prefix = Git(workingDir, "rev-parse", "--show-prefix").Trim();
                fileSystem.AddAllowedPath(root);
                string CheckOut(string name, string commit)
                {
                    var dir = Path.Combine(root, name);
                    Git(workingDir, "worktree", "add", "--detach", dir, commit);
                    worktrees.Add(dir);
                    return Path.Combine(dir, prefix, mprFileName);
                }
                return new MergeSpecificFilePaths(CheckOut("base", commitBase), CheckOut("mine", commitMine), CheckOut("theirs", commitTheirs));
            }
            catch (InvalidOperationException e)
            {
                worktrees.ForEach(dir => WorktreeRemove(workingDir, dir));
                return new VersionControlError("Could not check out the commits to merge.", e.Message);
            }
        }

        public Result<IList<FileChange>, VersionControlError> GetChangesOnDisk(string directory)
        {
            try
            {
                var top = Git(directory, "rev-parse", "--show-toplevel").Trim();
                var entries = Git(directory, "status", "--porcelain", "-z", "-uall").Split('\0', StringSplitOptions.RemoveEmptyEntries);
                var changes = new List<FileChange>();
                for (var i = 0; i < entries.Length; i++)
                {
                    var (x, y, path) = (entries[i][0], entries[i][1], entries[i].Substring(3));
                    changes.Add(new FileChange(Path.GetFullPath(Path.Combine(top, path)), x is 'A' or '?', x == 'D' || y == 'D'));
                    if (x is 'R' or 'C')
                    {
                        i++; // the original path of a rename or copy follows
                    }
                }
                return Result<IList<FileChange>, VersionControlError>.Ok(changes);
            }
            catch (InvalidOperationException e)
            {
                return new VersionControlError($"Could not read the changes in '{directory}'.", e.Message);
            }
        }

        /// <summary>Removes the worktree the path lies in, and its temporary folder once that is empty.</summary>
        public void WorktreeRemove(string workingDir, string worktreePath)
        {
            if (!Directory.Exists(worktreePath))
            {
                return;
            }
            var top = Git(worktreePath, "rev-parse", "--show-toplevel").Trim();
            Git(workingDir, "worktree", "remove", "--force", top);
            var root = Path.GetDirectoryName(top);
            if (Directory.Exists(root) && !Directory.EnumerateFileSystemEntries(root).Any())
            {
                fileSystem.DeleteDirectory(root);
            }
        }

        private static string Git(string directory, params string[] args)
        {
            var start = new ProcessStartInfo("git") { WorkingDirectory = directory, RedirectStandardOutput = true, RedirectStandardError = true };
            args.ToList().ForEach(start.ArgumentList.Add);
            using var process = Process.Start(start) ?? throw new InvalidOperationException("Could not start git.");
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException($"git {string.Join(" ", args)} failed ({process.ExitCode}): {error.Result.Trim()}");
            }
            return output;
        }
    }
}
