/*
 * Implements the show-module-version command. The runner loads the project named by the first
 * argument and looks up the module named by the second. It then lets ProjectUtils.ShowVersion
 * report that module's version, using its result as the exit code.
 */
using CommandLine;
using Zenranix.Common;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Projects;
using System;
using System.Linq;


namespace Zenranix.MelroDex.Module.Version
{
    [Verb("show-module-version", HelpText = "Show the version of the module specified")]
    public class ShowModuleVersionOptions: MxOptions
    {
        [UsedImplicitly]
        [Value(0, Required = true, MetaName = "TARGET-FILE", HelpText = "Target MPR file")]
        public string TargetFile { get; set; }

        [UsedImplicitly]
        [Value(1, Required = true, MetaName = "MODULE-NAME", HelpText = "Module name")]
        public string ModuleName { get; set; }

        /// <summary>
        /// The arguments appear in the same order as the Value indexes 0 and 1 above.
        /// </summary>
        protected override string UsageArguments => "TARGET-FILE MODULE-NAME";
    }

    [Service]
    public class ShowModuleVersionRunner : IShowModuleVersionRunner
    {
        private readonly ITerminal terminal;

        public ShowModuleVersionRunner(ITerminal terminal)
        {
            this.terminal = terminal;
        }

        public int Run(ShowModuleVersionOptions options) 
        {
            var project = ProjectUtils.LoadProject(options.TargetFile);

            // The name is matched exactly with ==, so a difference in letter case means the module
            // is not found.
            IModule module = project.GetModules(includeModuleType: ModuleTypeFilter.Both)
                .FirstOrDefault(m => m.Name == options.ModuleName);
            if (module == null)
            {
                terminal.WriteLine("Module '" + options.ModuleName + "' does not exist or is under the Add-Ons section.");
                return 1;
            }
            // Exit code 1 is returned only for a missing module; any other code comes from
            // ShowVersion.
            return ProjectUtils.ShowVersion(module);
        }
    }
}
