/*
 * Loads an MPR file through the repository, computes storage statistics with MprStats, and prints
 * them to the console as one table per category. The file's size on disk is read before loading
 * and is the denominator of every percentage printed. The file's directory must be added to the
 * allowed paths before the load. The static MprObject.UseTypeCache switch is turned off
 * beforehand; it is process-wide state and stays off after this method returns.
 */
using System;
using System.IO;
using Zenranix.CommandLine.Shared;
using Zenranix.CommandLine.Shared.Progress;
using Zenranix.MelroDex.Logging;
using Zenranix.Modeler.Storage.Mpr;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.MelroDex.AnalyzeMpr
{
    [Service]
    internal class MprFileAnalyzer : IMprFileAnalyzer
    {
        private IMprRepository mprRepository;
        private IFileSystem fileSystem;
        private ITerminal terminal;

        public MprFileAnalyzer(IMprRepository mprRepository, IFileSystem fileSystem, ITerminal terminal)
        {
            this.mprRepository = mprRepository;
            this.fileSystem = fileSystem;
            this.terminal = terminal;
        }

        public void AnalyzeMprFile(string mprFilePath, StatsOptions options)
        {
            // Resolving to a full path first lets GetDirectoryName below return a real directory
            // even when the argument is a bare file name relative to the working directory.
            mprFilePath = Path.GetFullPath(mprFilePath);
            fileSystem.AddAllowedPath(Path.GetDirectoryName(mprFilePath));
            // Size of the file as stored, taken before loading; if the file does not exist,
            // FileInfo.Length throws FileNotFoundException here.
            Int64 mprFileSize = new FileInfo(mprFilePath).Length;

            MprObject.UseTypeCache = false;

            MprInfo mpr = mprRepository.LoadMpr(mprFilePath, new ConsoleProgressInfo(terminal), true);
            Console.WriteLine("Calculating stats...");
            var stats = new MprStats().CalculateStats(mpr, options);

            Console.WriteLine();
            Console.WriteLine("MPR File Analysis");
            Console.WriteLine("----------------------------------------------------------------------------------------------------------------------------");
            Console.WriteLine($"            MPR File: " + mprFilePath);
            Console.WriteLine($"        Size on disk: {mprFileSize:N0} bytes");
            Console.WriteLine($"      Zenranix version: " + mpr.Metadata.ProductVersion);
            Console.WriteLine($"     Number of units: {mpr.Units.Count:N0}");

            foreach (StatsCategory category in stats.Categories)
            {
                Console.WriteLine();
                Console.WriteLine(category.Name ?? "");
                Console.WriteLine("----------------------------------------------------------------------------------------------------------------------------");
                foreach (StatsDetail detail in category.Details)
                {
                    // A negative Occurrences value leaves the column blank, so details without a
                    // count still print on one line.
                    var occurrencesLabel = detail.Occurrences >= 0 ? $"{detail.Occurrences,12:N0} occurrences" : "";
                    // The percentage is of the whole file: 250 bytes in a 1,000-byte file prints
                    // 25.00. Multiplying by 100.0 first forces floating-point division instead of
                    // integer division.
                    Console.WriteLine($"{detail.Name,60} | {detail.TotalBytes,12:N0} bytes | {detail.TotalBytes * 100.0 / mprFileSize,5:N2}% of MPR | {occurrencesLabel}");
                }
            }
        }
    }
}
