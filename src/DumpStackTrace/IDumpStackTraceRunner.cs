/*
 * Contract for running the dump-stack-trace verb from its options, returning an exit code.
 */
namespace Zenranix.MelroDex.DumpStackTrace
{
    public interface IDumpStackTraceRunner
    {
        int Run(DumpStackTraceOptions options);
    }
}
