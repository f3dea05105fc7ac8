/*
 * Contract for running translation from parsed options and returning an exit code for the command
 * line.
 */
using Zenranix.CommandLine.Shared;
using Zenranix.MelroDex.Logging;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;

namespace Zenranix.MelroDex.Translation
{
    interface ITranslationRunner
    {
        int Run(TranslationOptions options);
    }
}
