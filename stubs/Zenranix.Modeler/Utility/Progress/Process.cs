// Stand-in for Zenranix Studio Pro's modeler: processes, lists of steps run in order by a process runner
// (Zenranix.Modeler.Utility.Progress). Finalize steps run after the other steps.
using Zenranix.Modeler.Internationalization;

namespace Zenranix.Modeler.Utility.Progress
{
    public enum StepState
    {
        Pending,
        Running,
        Done
    }

    public class Step(bool isFinalize, Action<IProgressInfo> action)
    {
        public bool IsFinalize { get; } = isFinalize;
        public StepState State { get; set; }

        public void Run(IProgressInfo progressInfo) => action(progressInfo);
    }

    public interface IProcess
    {
        IEnumerable<Step> Steps { get; }

        void AddStep(LocalizableString title, bool cancelable, Action<IProgressInfo> action);

        void AddFinalizeStep(LocalizableString title, bool cancelable, Action<IProgressInfo> action);
    }

    public class Process : IProcess
    {
        private readonly List<Step> steps = [];

        /// <summary>The title and cancelability are for Studio Pro's progress dialog; the console runners show neither.</summary>
        public Process(LocalizableString title, bool cancelable = false)
        {
        }

        public IEnumerable<Step> Steps => steps.Where(s => !s.IsFinalize).Concat(steps.Where(s => s.IsFinalize));

        public void AddStep(LocalizableString title, bool cancelable, Action<IProgressInfo> action) => steps.Add(new Step(false, action));

        public void AddFinalizeStep(LocalizableString title, bool cancelable, Action<IProgressInfo> action) => steps.Add(new Step(true, action));
    }

    public interface IProcessFactory
    {
        IProcess Create(LocalizableString title, bool cancelable);
    }

    [Service]
    public class ProcessFactory : IProcessFactory
    {
        public IProcess Create(LocalizableString title, bool cancelable) => new Process(title, cancelable);
    }

    public interface IProcessRunner
    {
        bool Run();
    }

    public interface IProcessRunnerFactory
    {
        IProcessRunner Create(IProcess process);
    }
}
