/*
 * Runs a process's steps one after another on the calling thread, passing the runner itself to
 * each step as its progress target, so messages go to the console with a " * " prefix and progress
 * is discarded.
 */
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;
using System;

namespace Zenranix.MelroDex
{
    /// <summary>
    /// A very simple ProcessRunner.
    /// Used to exercize the process steps in a simple direct way.
    /// </summary>
    [Service(typeof(IProcessRunnerFactory))]
    class SimpleProcessRunnerFactory : IProcessRunnerFactory
    {
        public IProcessRunner Create(IProcess process)
        {
            return new SimpleProcessRunner(process);
        }

        class SimpleProcessRunner : IProcessRunner, IProgressInfo
        {
            public SimpleProcessRunner(IProcess process)
            {
                this.Process = process;
            }

            public IProcess Process { get; }
            public bool CancellationPending => false;

            public bool Cancelled { get; set; }

            public bool Run()
            {
                foreach (var step in Process.Steps)
                {
                    step.State = StepState.Running;
                    // Cancelled is checked only after this step has been marked Done, so the step
                    // that sets it still ends in the Done state and later steps are skipped.
                    step.Run(this);
                    step.State = StepState.Done;
                    if (CancellationPending)
                        break;
                    if (Cancelled)
                        break;
                }
                // CancellationPending is always false, so this is false only when Cancelled was
                // set.
                return !(CancellationPending || Cancelled);
            }


            public void ReportMessage(string message)
            {
                Console.WriteLine(" * " + message);
            }

            public void ReportProgress(long current, long total)
            {
            }
        }
    }
}
