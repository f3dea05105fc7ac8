/*
 * Collects stack traces of all threads of a running Studio Pro process and prints them or writes
 * them to a new file. Run rejects non-x64 processes on Windows and macOS and resolves the target
 * id through GetProcessId. It then fetches the report as one string and splits it into lines.
 * Every failure path prints a message and returns 1, and success returns 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Threading;

namespace Zenranix.MelroDex.DumpStackTrace
{
    [Service]
    internal class DumpStackTraceRunner : IDumpStackTraceRunner
    {
        public int Run(DumpStackTraceOptions options)
        {
            // The check is on the architecture this tool itself runs as, not on the target
            // process, and no architecture check is made on other systems.
            if (OperatingSystem.IsWindows()
                && RuntimeInformation.ProcessArchitecture != Architecture.X64)
            {
                Console.WriteLine("The '" + options.Verb + "' command is not yet supported on ARM versions of Windows.");
                return 1;
            }
            if (OperatingSystem.IsMacOS()
                && RuntimeInformation.ProcessArchitecture != Architecture.X64)
            {
                Console.WriteLine("The '" + options.Verb + "' command is not yet supported on Apple Silicon.");
                return 1;
            }

            var id= GetProcessId(options);
            // GetProcessId has already printed why it failed, so only the exit code is set here.
            if (id == -1)
            {
                return 1;
            }

            Console.WriteLine("Creating the report...");
            // Splitting on Environment.NewLine gives the lines that are printed one by one or
            // passed to File.WriteAllLines.
            var lines = ThreadDiagnostics
                .GetStackTraces(id, true)
                .Split(Environment.NewLine);

            if (string.IsNullOrEmpty(options.OutputFile))
            {
                foreach (var line in lines)
                {
                    Console.WriteLine(line);
                }
            }
            else
            {
                Console.WriteLine("Writing the report to file...");
                // An existing file is never overwritten; this is checked only after the report has
                // been built, so that work is discarded in that case.
                if (File.Exists(options.OutputFile))
                {
                    Console.WriteLine($"   The file {options.OutputFile} already exists. Please choose a different name.");
                    return 1;
                }

                File.WriteAllLines(options.OutputFile, lines);
            }
            Console.WriteLine("Report created successfully");
            return 0;
        }

        /// <summary>
        /// Returns the id to target, or -1 after printing the reason; callers must check for -1
        /// before using the value.
        /// </summary>
        private static int GetProcessId(DumpStackTraceOptions options)
        {
            var processIdArg = options.ProcessId;
            // With no id given, the code falls back to looking up processes named studiopro, and
            // prints the usage text if the lookup yields no process.
            if (string.IsNullOrEmpty(processIdArg))
            {
                Console.WriteLine("Searching for a Studio Pro process...");
                var process = Process.GetProcessesByName("studiopro")
                    .SingleOrDefaultSafe();
                if (process is not null)
                {
                    Console.WriteLine($"   Found a process with id {process.Id}");
                    return process.Id;
                }
                Console.WriteLine("   The Studio Pro process could not be found. Please specify a process id.");
                Console.WriteLine("   " + options.GetUsage());
                return -1;
            }

            Console.WriteLine("Parsing the process id...");
            // Any integer text is accepted, e.g. "1234" returns 1234; whether that process exists
            // is not checked here.
            if (int.TryParse(processIdArg, out var processId))
            {
                return processId;
            }

            Console.WriteLine($"   The specified process id {processIdArg} is not valid.");
            return -1;
        }
    }
}
