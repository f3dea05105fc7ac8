/*
 * Contract for analyzing the MPR file at a path, using the given statistics options.
 */
using Zenranix.Modeler.Storage.Mpr;

namespace Zenranix.MelroDex.AnalyzeMpr
{
    interface IMprFileAnalyzer
    {
        void AnalyzeMprFile(string mprFilePath, StatsOptions options);
    }
}
