/*
 * Rewrites an MPR file in place using a chosen storage format version. The V1 and V2 overloads of
 * Run only pick the target format. Both pass into one private Run, which loads every unit of the
 * file and writes them back to the same path with only the format version in the metadata changed.
 */
using System.IO;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Storage.Mpr;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.ApplyMprFormat
{
    [Service]
    internal class ApplyMprFormatRunner: IApplyMprFormatRunner
    {
        private readonly ITerminal terminal;
        private readonly IFileSystem fileSystem;
        private readonly IMprRepository mprRepository;

        public ApplyMprFormatRunner(ITerminal terminal, IFileSystem fileSystem, IMprRepository mprRepository)
        {
            this.terminal = terminal;
            this.fileSystem = fileSystem;
            this.mprRepository = mprRepository;
        }

        public int Run(ApplyMprFormatV1Options options)
        {
            return Run(options.FilePathToMpr, DatabaseFormat.V1);
        }

        public int Run(ApplyMprFormatV2Options options)
        {
            return Run(options.FilePathToMpr, DatabaseFormat.V2);
        }

        private int Run(string mprFilePath, DatabaseFormat targetFormat)
        {
            // This is a static flag, so it affects the whole process, and it is not restored at
            // the end of this method.
            MprObject.UseTypeCache = false;
            // The path is made absolute so that GetDirectoryName gives a real folder: a relative
            // "app.mpr" becomes a full path, and its folder is then added as an allowed path
            // before loading.
            mprFilePath = Path.GetFullPath(mprFilePath);
            fileSystem.AddAllowedPath(Path.GetDirectoryName(mprFilePath)!);
            terminal.WriteLine($"Loading MPR file located at {mprFilePath}...");
            var mpr = mprRepository.LoadMpr(mprFilePath, null, true);
            terminal.WriteLine($"Rewriting MPR file using MPR storage format version {(int)targetFormat}...");
            // The with expression copies the metadata record and changes only FormatVersion.
            // CreateMpr then writes all loaded units to the path they were read from.
            var upgradedMetadata = mpr.Metadata with { FormatVersion = targetFormat };
            mprRepository.CreateMpr(mprFilePath, upgradedMetadata, mpr.Units.Values);
            // Reaching this line always gives 0; a failure in loading or creating surfaces as an
            // exception, not as an exit code.
            return 0;
        }
    }
}
