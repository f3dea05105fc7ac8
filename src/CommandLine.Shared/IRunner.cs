namespace Zenranix.CommandLine.Shared
{
    /// <summary>Runs a verb with its options; returns the exit code.</summary>
    public interface IRunner<in T>
    {
        int Run(T options);
    }
}
