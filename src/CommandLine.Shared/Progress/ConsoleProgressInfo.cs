/*
 * Adapts the terminal to the progress interface: each reported message becomes one line on
 * standard output, and Cancelled is only stored here, for callers to set and read.
 */
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.CommandLine.Shared.Progress
{
    /// <summary>Reports progress messages on the terminal.</summary>
    public class ConsoleProgressInfo : IProgressInfo
    {
        private readonly ITerminal terminal;

        public ConsoleProgressInfo(ITerminal terminal)
        {
            this.terminal = terminal;
        }

        public bool Cancelled { get; set; }

        public void ReportMessage(string message)
        {
            this.terminal.WriteLine(message);
        }
    }
}
