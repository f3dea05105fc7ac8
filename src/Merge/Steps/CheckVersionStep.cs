/*
 * First merge step (Order 1). It reads the product version stored in each of the base, mine and
 * theirs files and checks it with the modeler version provider. All three are always checked, and
 * every failure is added to one message, so each incompatible file is reported together. Any
 * failure makes the step return UnsupportedVersion.
 */
using Zenranix.MelroDex.Merge.Git;
using Zenranix.MelroDex.Merge.Interfaces;
using Zenranix.MelroDex.Merge.Interfaces.Steps;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;
using Zenranix.Modeler.Utility.Versioning;

namespace Zenranix.MelroDex.Merge.Steps
{
    [Service]
    public class CheckVersionStep : IMergeRunnerStep, IGitMergeRunnerStep
    {
        #region ErrorMessages
        /// <summary>
        /// {0} is filled with the file path. Each failure appends this line, a newline, the
        /// provider's error text and another newline.
        /// </summary>
        internal const string ERROR_MESSAGE = "{0} version is incompatible with this version of mx.exe:";
        #endregion

        private readonly IModelerVersionProvider modelerVersionProvider;
        private readonly IDatabaseMetadataChecker databaseMetadataChecker;

        public CheckVersionStep(
            IModelerVersionProvider modelerVersionProvider,
            IDatabaseMetadataChecker databaseMetadataChecker)
        {
            this.modelerVersionProvider = modelerVersionProvider;
            this.databaseMetadataChecker = databaseMetadataChecker;
        }

        public int Order => 1;

        public string Name => "Checking MPR Versions.";

        public MergeCode Execute(IMergeOptions options, IProgressInfo progressInfo)
        {
            var versionErrorsMessage = LocalizableString.Empty;
            CheckVersion(options.FilePathBase, ref versionErrorsMessage);
            CheckVersion(options.FilePathMine, ref versionErrorsMessage);
            CheckVersion(options.FilePathTheirs, ref versionErrorsMessage);

            // The message starts empty and only grows on failure, so a blank value means all three
            // versions passed.
            if (!string.IsNullOrWhiteSpace(versionErrorsMessage.LocalizedValue))
            {
                progressInfo.ReportMessage(versionErrorsMessage);
                return MergeCode.UnsupportedVersion;
            }

            return MergeCode.Success;
        }

        /// <summary>
        /// Passed by ref so each call appends to the same accumulated message rather than replacing
        /// it.
        /// </summary>
        private void CheckVersion(string filepath, ref LocalizableString versionErrorsMessage)
        {
            var version = databaseMetadataChecker.GetVersion(filepath);
            var result = modelerVersionProvider.CheckProjectVersion(version);

            if (result.Failed)
            {
                versionErrorsMessage = versionErrorsMessage.Concat(Localizations.I18n(ERROR_MESSAGE, filepath), "\n", result.ErrorMessage, "\n");
            }
        }
    }
}
