/*
 * Compares two project files, base and mine, and writes the unit-level differences as JSON. Run
 * first checks that both versions are supported, then loads each project only to see whether it
 * needs conversion. It converts it in place when loose checking is allowed, and otherwise stops
 * with an error code. It then loads both MPR files, runs the differ, and maps each diff item to a
 * model object from the Diff.Model types. Changed units get property-level details through
 * HandleChange. The result goes to stdout or to the output file, and any exception is turned into
 * exit code 129.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommandLine;
using Zenranix.CommandLine.Shared;
using Zenranix.CommandLine.Shared.Progress;
using Zenranix.Common;
using Zenranix.Modeler.DiffLib;
using Zenranix.Modeler.DiffLib.Status;
using Zenranix.Modeler.MergeLib.UnitsAlgorithm;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Storage.Mpr;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.VersionControl.Status;
using Zenranix.MelroDex.Convert;
using Zenranix.MelroDex.Diff.Model;
using Zenranix.MelroDex.Merge.Interfaces;
using Newtonsoft.Json;

namespace Zenranix.MelroDex.Diff
{
    [Service]
    public class DiffRunner : IDiffRunner
    {
        public DiffRunner(IVersionChecker versionChecker, IMprRepository mprRepository, IDifferencesRendererPipeline differencesRendererPipeline,
            IDirectoryConverter directoryConverter, ITerminal terminal, IFileSystem fileSystem, IDatabaseManager databaseManager)
        {
            this.versionChecker = versionChecker;
            this.mprRepository = mprRepository;
            this.differencesRendererPipeline = differencesRendererPipeline;

            this.directoryConverter = directoryConverter;
            _terminal = terminal;
            _fileSystem = fileSystem;
            this.databaseManager = databaseManager;
        }

        /// <summary>
        /// Return values are 0 on success, ToolsetReturnCodes.ERROR_UNSUPPORTED_VERSION on a
        /// version or conversion problem, and 129 for any exception raised inside the try block.
        /// </summary>
        public int Run(DiffOptions options)
        {
            try
            {
                Result result = versionChecker.CheckVersion(options.FilePathBase, options.FilePathMine);

                if (result.Failed)
                {
                    _terminal.WriteLine(result.ErrorMessage, StdStream.StdOut);

                    return ToolsetReturnCodes.ERROR_UNSUPPORTED_VERSION;
                }

                // Both project directories are registered as allowed paths before any loading or
                // conversion reads or writes files there.
                ProjectUtils.AddProjectDirAsAllowedPath(options.FilePathBase);
                ProjectUtils.AddProjectDirAsAllowedPath(options.FilePathMine);

                // These full project loads, with units, serve only the ConversionNeeded checks
                // below; the comparison itself uses the MPR loads further down.
                Project minePrj = databaseManager.Do(options.FilePathMine, (IDatabase db) => db.Load<Project>(new ConsoleProgressInfo(_terminal), loadUnits: true));
                Project basePrj = databaseManager.Do(options.FilePathBase, (IDatabase db) => db.Load<Project>(new ConsoleProgressInfo(_terminal), loadUnits: true));

                if (minePrj.ConversionNeeded())
                {
                    if (!options.LooseVersionCheck)
                    {
                        _terminal.WriteLine("Project " + options.FilePathMine + " needs conversion. Cannot diff. Please use -l switch to try automatic conversion.", StdStream.StdOut);
                        return ToolsetReturnCodes.ERROR_UNSUPPORTED_VERSION;
                    }

                    // Conversion works on the directory that holds the project file and rewrites
                    // it in place.
                    directoryConverter.Convert(Path.GetDirectoryName(options.FilePathMine), checkForErrors: true);
                }

                if (basePrj.ConversionNeeded())
                {
                    if (!options.LooseVersionCheck)
                    {
                        _terminal.WriteLine("Project " + options.FilePathBase + " needs conversion. Cannot diff. Please use -l switch to try automatic conversion.", StdStream.StdOut);
                        return ToolsetReturnCodes.ERROR_UNSUPPORTED_VERSION;
                    }

                    directoryConverter.Convert(Path.GetDirectoryName(options.FilePathBase), checkForErrors: true);
                }

                ConsoleProgressInfo progressInfo = new (_terminal);

                _terminal.WriteLine("Loading " + options.FilePathBase, StdStream.StdOut);
                // The MPR files are loaded after any conversion above, so the comparison reads the
                // files as they are on disk at that point.
                MprInfo baseMpr = mprRepository.LoadMpr(
                    options.FilePathBase,
                    progressInfo,
                    true
                );

                _terminal.WriteLine("Loading " + options.FilePathMine, StdStream.StdOut);
                MprInfo mineMpr = mprRepository.LoadMpr(
                    options.FilePathMine,
                    progressInfo,
                    true
                );

                _terminal.WriteLine("Comparing apps", StdStream.StdOut);
                List<DiffItem> diff = new Differ(baseMpr, mineMpr).Diff();

                MprDiff mprDiff = new(options.FilePathBase, options.FilePathMine);
                foreach (DiffItem item in diff)
                {
                    // Each case reads unit data from the side where the unit exists: Added from
                    // mine, Deleted from base, and Moved from both, with base giving the old
                    // container and mine giving the new one.
                    switch (item.Type)
                    {
                        case DiffItemType.Added:
                            var mprUnit = mineMpr.Units[item.UnitID];
                            var addedDiff = new UnitAddedDiff(mprUnit.Contents.Type, item.UnitID)
                            {
                                ContainerId = mprUnit.ContainerID,
                                ContainmentName = mprUnit.ContainmentName
                            };
                            mprDiff.UnitDifferences.Add(addedDiff);
                            break;
                        case DiffItemType.Moved:
                            var mineUnit = mineMpr.Units[item.UnitID];
                            var baseUnit = baseMpr.Units[item.UnitID];
                            var movedDiff = new UnitMovedDiff(mineUnit.Contents.Type, item.UnitID)
                            {
                                FromContainmentName = baseUnit.ContainmentName,
                                FromContainer = baseUnit.ContainerID,
                                ContainmentName = mineUnit.ContainmentName,
                                ContainerId = mineUnit.ContainerID
                            };
                            mprDiff.UnitDifferences.Add(movedDiff);
                            break;
                        case DiffItemType.Changed:
                            mprDiff.UnitDifferences.Add(HandleChange(baseMpr, mineMpr, item));
                            break;
                        case DiffItemType.Deleted:
                            var deletedUnit = baseMpr.Units[item.UnitID];
                            var deletedDiff = new UnitDeletedDiff(deletedUnit.Contents.Type, item.UnitID)
                            {
                                ContainerId = deletedUnit.ContainerID,
                                ContainmentName = deletedUnit.ContainmentName
                            };
                            mprDiff.UnitDifferences.Add(deletedDiff);
                            break;
                        default:
                            // An unknown item type throws; the outer catch turns this into exit
                            // code 129, and no output is written.
                            throw new ArgumentOutOfRangeException();
                    }
                }

                _terminal.WriteLine("Writing diff to " + options.FilePathOutput, StdStream.StdOut);
                // Newtonsoft serializes each list entry by its runtime type, so every entry
                // carries the properties of its own diff class.
                string diffOutput = JsonConvert.SerializeObject(mprDiff);

                // With a blank output path, the JSON is written to stdout.
                if (string.IsNullOrWhiteSpace(options.FilePathOutput))
                {
                    _terminal.WriteLine(diffOutput, StdStream.StdOut);
                }
                else
                {
                    // A bare file name such as "diff.json" has an empty directory part, so the
                    // current directory is the one made writable for the write.
                    string dir = Path.GetDirectoryName(options.FilePathOutput);
                    if (string.IsNullOrWhiteSpace(dir))
                    {
                        dir = Environment.CurrentDirectory;
                    }

                    _fileSystem.WithAllowedPath(dir, () =>
                        _fileSystem.WriteAllText(options.FilePathOutput, diffOutput, Encoding.UTF8)
                    );
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is printed, not the stack trace.
                _terminal.WriteLine("Exception during diffing:", StdStream.StdOut);
                _terminal.WriteLine(ex.Message, StdStream.StdOut);
                return 129;
            }
            return 0;
        }

        /// <summary>
        /// Builds a changed-unit entry whose details come from the modification rows that the
        /// renderer produces for the base and mine versions of the unit.
        /// </summary>
        private IUnitDiff HandleChange(MprInfo baseMpr, MprInfo mineMpr, DiffItem unitDiffItem)
        {
            var baseUnit = baseMpr.Units[unitDiffItem.UnitID];
            var mineUnit = mineMpr.Units[unitDiffItem.UnitID];

            // The comparison unit is built from the container of mine's unit, not from the unit
            // itself, together with its full chain of parent containers.
            var comparisonUnit = ToStorageUnit(mineMpr.Units[mineUnit.ContainerID], mineMpr.Units);

            var renderer = new DifferencesRenderer(this.differencesRendererPipeline, baseUnit, mineUnit, comparisonUnit);
            var modificationRows = renderer.GetModificationRows();

            var changedDiff = new UnitChangedDiff(mineUnit.Contents.Type, unitDiffItem.UnitID)
            {
                ContainerId = mineUnit.ContainerID,
                ContainmentName = mineUnit.ContainmentName
            };

            // Each row becomes one UnitChangeDetails, and each status item of a row becomes one
            // ObjectChangeDetails nested inside it.
            foreach (ModificationRow modificationRow in modificationRows)
            {
                var changeDetails = new UnitChangeDetails
                {
                    Description = modificationRow.ElementText.OriginalValue,
                    Visual = modificationRow.IsPurelyVisual,
                    ChangeType = modificationRow.NewStatus.ToString(),
                    changeDetails = modificationRow.ObjectStatusItems.Select(ToChangeDetails).ToList()
                };

                changedDiff.ChangeDetails.Add(changeDetails);
            }

            return changedDiff;
        }

        /// <summary>
        /// Recurses up the container chain until it reaches a unit that is its own container, which
        /// becomes the root with a null parent. For example, for B in container A, where
        /// A.ContainerID equals A.UnitID, A is converted first and then B is wrapped with A as its
        /// container. A container ID missing from units makes the dictionary lookup throw.
        /// </summary>
        private static IStorageUnit ToStorageUnit(MprUnit unit, IReadOnlyDictionary<System.Guid, MprUnit> units)
        {
            if (unit.ContainerID == unit.UnitID)
            {
                return MprObjectConverter.ToStorageUnit(unit.Contents, null);
            }

            var container = ToStorageUnit(units[unit.ContainerID], units);

            return MprObjectConverter.ToStorageUnit(unit.Contents, container);
        }

        /// <summary>
        /// The renderer's NewValue is stored as MineValue, matching the "mineValue" JSON name.
        /// </summary>
        private static ObjectChangeDetails ToChangeDetails(ObjectStatusItem statusItem)
        {
            return new ObjectChangeDetails(statusItem.PropertyName)
            {
                Visual = statusItem.IsPurelyVisual,
                BaseValue = statusItem.BaseValue,
                MineValue = statusItem.NewValue
            };
        }

        private readonly IVersionChecker versionChecker;
        private readonly IMprRepository mprRepository;
        private readonly IDifferencesRendererPipeline differencesRendererPipeline;
        private readonly IDirectoryConverter directoryConverter;
        private readonly ITerminal _terminal;
        private readonly IFileSystem _fileSystem;
        private readonly IDatabaseManager databaseManager;
    }
}
