/*
 * Builds the texts the command-line tool shows from a CommandLineParser ParserResult: one verb's
 * options help, the top-level help that lists the verbs, and an error report followed by a usage
 * line. Options help creates a fresh instance of the matched options type and lets it wrap the
 * generated options table. Toolset help handles "help VERB" by reparsing VERB with "--help" and
 * passing the result on to the options help. Both kinds of help take the version text from the
 * injected provider, and NewHelpText sets the base for every HelpText built here.
 */
using System;
using System.Linq;
using CommandLine;
using CommandLine.Text;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Versioning;

namespace Zenranix.MelroDex
{
    /// <summary>Help texts built from the verbs' options classes with CommandLineParser's HelpText.</summary>
    [Service]
    internal class AutoHelpProvider : IAutoHelpProvider
    {
        /// <summary>
        /// Shown in the toolset help, and used in error output when the parsed type is not a verb's
        /// options class.
        /// </summary>
        private const string ToolsetUsage = "Usage: mx VERB [OPTIONS] [ARGUMENTS]";

        private readonly IModelerVersionProvider versionProvider;

        public AutoHelpProvider(IModelerVersionProvider versionProvider)
        {
            this.versionProvider = versionProvider;
        }

        public string GetOptionsHelp(ParserResult<object> parserResult)
        {
            // Current is the matched verb's type, which must implement IMxOptions and have a
            // public parameterless constructor, otherwise the cast or CreateInstance throws; the
            // new instance only supplies help text, not the parsed values.
            var options = (IMxOptions)Activator.CreateInstance(parserResult.TypeInfo.Current);
            // Leading and trailing line breaks are trimmed because GetSpecificHelp adds its own
            // line breaks around this table.
            var description = NewHelpText().AddOptions(parserResult).ToString().Trim('\r', '\n');
            return options.GetSpecificHelp(description, this.versionProvider.GetVersionText());
        }

        public string GetToolsetHelp(ParserResult<object> parserResult)
        {
            var verbs = parserResult.TypeInfo.Choices.ToArray();
            // The cast and First assume a failed parse that holds a HelpVerbRequestedError; a
            // Parsed result or a result without that error throws.
            var request = ((NotParsed<object>)parserResult).Errors.OfType<HelpVerbRequestedError>().First();
            if (request.Matched)
            {
                // Parsing {"check", "--help"} for "mx help check" gives a result whose Current is
                // the check verb's type, which is what GetOptionsHelp reads; AutoVersion is off so
                // no version option is added.
                using var parser = new Parser(s => s.AutoVersion = false);
                return GetOptionsHelp(parser.ParseArguments(new[] { request.Verb, "--help" }, verbs));
            }

            var help = NewHelpText();
            help.Heading = "mx, the command-line tool of Zenranix Studio Pro " + this.versionProvider.GetVersionText();
            // Verb names are listed without dashes, unlike options, for which NewHelpText turns
            // dashes on.
            help.AddDashesToOption = false;
            return help.AddPreOptionsLine(ToolsetUsage).AddVerbs(verbs);
        }

        public string GetErrorAndUsage(ParserResult<object> parserResult)
        {
            var sentences = SentenceBuilder.Create();
            var errors = HelpText.RenderParsingErrorsText(parserResult, sentences.FormatError, sentences.FormatMutuallyExclusiveSetErrors, 2);
            var type = parserResult.TypeInfo.Current;
            // For "mx check --bogus" this is the check verb's own usage line; when no verb's
            // options type was matched, the general usage line is used.
            var usage = typeof(IMxOptions).IsAssignableFrom(type) ? ((IMxOptions)Activator.CreateInstance(type)).GetUsage() : ToolsetUsage;
            return sentences.ErrorsHeadingText() + Environment.NewLine + errors + Environment.NewLine + Environment.NewLine + usage;
        }

        private static HelpText NewHelpText() =>
            new HelpText { Heading = "", Copyright = "", AutoVersion = false, AddDashesToOption = true, AdditionalNewLineAfterOption = false };
    }
}
