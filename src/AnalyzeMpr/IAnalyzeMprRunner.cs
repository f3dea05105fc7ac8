/*
 * Contract for running the analyze-mpr verb from its parsed options and returning an exit code.
 */
namespace Zenranix.MelroDex.AnalyzeMpr
{
    public interface IAnalyzeMprRunner
    {
        int Run(AnalyzeMprOptions analyzeMprOptions);
    }
}
