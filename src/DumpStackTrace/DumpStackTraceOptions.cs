/*
 * Declares the hidden 'dump-stack-trace' verb with two optional string options, a process id and
 * an output file; either may be absent, and the runner decides what to do in that case.
 */
using CommandLine;
using Zenranix.Common;

namespace Zenranix.MelroDex.DumpStackTrace
{
    [Verb("dump-stack-trace", false, HelpText = "Dump a debugging report with stack-traces of all threads of a running Studio Pro process", Hidden = true)]
    public class DumpStackTraceOptions : MxOptions
    {
        /// <summary>
        /// Kept as a string so the runner can parse it and report invalid input itself.
        /// </summary>
        [UsedImplicitly, Option('p', "process-id", HelpText = "The id of the Studio Pro process", Hidden = false, Required = false)]
        public string? ProcessId { get; set; }

        [UsedImplicitly, Option('f', "output-file", HelpText = "The path and name of the file to write the output to", Hidden = false, Required = false)]
        public string? OutputFile { get; set; }

        protected override string? UsageArguments => "[-p pid] [-f outputfile]";
    }
}
