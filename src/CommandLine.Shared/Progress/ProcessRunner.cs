using System;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.CommandLine.Shared.Progress
{
    /// <summary>
    /// Runs a process's steps in order, reporting on the terminal. A step that fails or requests cancellation
    /// cancels the remaining steps; finalize steps always run. A failure's message goes to standard error unless muted.
    /// </summary>
    public class ProcessRunner : IProcessRunner
    {
        private readonly IProcess process;
        private readonly ITerminal terminal;
        private readonly bool muteErrorMessages;

        public ProcessRunner(IProcess process, ITerminal terminal, bool muteErrorMessages = false)
        {
            this.process = process;
            this.terminal = terminal;
            this.muteErrorMessages = muteErrorMessages;
        }

        public bool Run()
        {
            var progressInfo = new ConsoleProgressInfo(this.terminal);
            foreach (var step in this.process.Steps)
            {
                if (progressInfo.Cancelled && !step.IsFinalize)
                    continue;
                step.State = StepState.Running;
                try
                {
                    step.Run(progressInfo);
                }
                catch (Exception e)
                {
                    progressInfo.Cancelled = true;
                    if (!this.muteErrorMessages)
                        this.terminal.WriteLine(e, StdStream.Error);
                }
                step.State = StepState.Done;
            }
            return !progressInfo.Cancelled;
        }
    }
}
