/*
 * Second merge step (Order 2). It converts base, mine and theirs, in that order, through the MPR
 * converter. It stops at the first file the converter reports as failed and returns Exception, so
 * the remaining files are left unconverted.
 */
using Zenranix.MelroDex.Merge.Interfaces;
using Zenranix.MelroDex.Merge.Interfaces.Steps;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.MelroDex.Merge.Steps;

[Service]
public class ConvertStep : IMergeRunnerStep
{
    private IMprConverter mprConverter;

    public ConvertStep(IMprConverter mprConverter)
    {
        this.mprConverter = mprConverter;
    }

    public int Order => 2;
    public string Name => "Converting MPRs";

    public MergeCode Execute(IMergeOptions options, IProgressInfo progressInfo)
    {
        if (!mprConverter.Convert(options.FilePathBase, progressInfo))
        {
            return MergeCode.Exception;
        }

        if (!mprConverter.Convert(options.FilePathMine, progressInfo))
        {
            return MergeCode.Exception;
        }

        if (!mprConverter.Convert(options.FilePathTheirs, progressInfo))
        {
            return MergeCode.Exception;
        }

        return MergeCode.Success;
    }
}
