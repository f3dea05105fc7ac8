/*
 * Converts one project file for merging when the rev converter finds it needed, doing the work
 * inside the file system's allowed-path scope for the file's folder. A null or blank path is
 * reported to the optional progress sink and gives false. Any other path gives true.
 */
using Zenranix.MelroDex.Merge.Interfaces;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;
using Zenranix.Modeler.VersionControl;

namespace Zenranix.MelroDex.Merge;

[Service]
public class MprConverter : IMprConverter
{
    private IRevConverter revConverter;
    private IFileSystem fileSystem;

    public MprConverter(IRevConverter revConverter, IFileSystem fileSystem)
    {
        this.revConverter = revConverter;
        this.fileSystem = fileSystem;
    }

    public bool Convert(string mprFilePath, IProgressInfo progressInfo)
    {
        if (string.IsNullOrWhiteSpace(mprFilePath))
        {
            progressInfo?.ReportMessage(Localizations.NotI18n("The file path is empty."));
            return false;
        }

        var mprFolder = Path.GetDirectoryName(mprFilePath);

        fileSystem.WithAllowedPath(mprFolder, () =>
        {
            this.revConverter
                .SilentlyConvertIfNeeded(progressInfo, mprFilePath);
        });

        return true;
    }
}
