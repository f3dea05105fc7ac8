/*
 * Entry point: installs the localization provider first, then returns as exit code the
 * ProcessArguments result from the IMelroDex that ProgramHelper supplies.
 */
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Internationalization;
namespace Zenranix.MelroDex
{
    class Program
    {
        static int Main(string[] args)
        {
            Localizations.UseCustomLocalizationProvider(new OriginalTextProvider());
            return ProgramHelper.InitializeAndRun<IMelroDex>(melroDex => melroDex.ProcessArguments(args));
        }
    }
}
