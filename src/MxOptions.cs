/*
 * Acts as the base of each verb's options class. The verb name and the default explanation are
 * read from the VerbAttribute of the concrete subclass. GetSpecificHelp assembles the usage line,
 * the explanation, the options table, the return codes and the examples in that order. Subclasses
 * override the protected members to add arguments, text, codes and examples.
 */
using System;
using System.Reflection;
using System.Text;
using CommandLine;

namespace Zenranix.MelroDex
{
    /// <summary>Base of every verb's options: its usage line and help text (explanation, return codes, examples).</summary>
    public abstract class MxOptions : IMxOptions
    {
        /// <summary>
        /// Null when the subclass has no VerbAttribute, and then the usage line becomes just
        /// "Usage: mx".
        /// </summary>
        public string Verb => GetType().GetCustomAttribute<VerbAttribute>()?.Name;

        protected virtual string UsageArguments => "";

        protected virtual string SpecificHelpText => GetType().GetCustomAttribute<VerbAttribute>()?.HelpText;

        /// <summary>
        /// TrimEnd removes the trailing space when there are no arguments: verb "check" gives
        /// "Usage: mx check".
        /// </summary>
        public string GetUsage() => ("Usage: mx " + Verb + " " + UsageArguments).TrimEnd();

        public string GetSpecificHelp(string optionsDescription, string versionText)
        {
            var help = new StringBuilder();
            help.AppendLine(GetUsage()).AppendLine();
            PrintExplanation(line => help.AppendLine(line), versionText);
            help.AppendLine("Options:").AppendLine(optionsDescription).AppendLine();
            help.AppendLine("Return codes:");
            // The code is left-aligned in a 5-character column after two spaces: (0, "success")
            // becomes "  0    success".
            PrintReturnCodes((code, text) => help.AppendLine($"  {code,-5}{text}"));
            // Examples come last; the default prints none, so the help then ends with the return
            // codes.
            PrintExamples(line => help.AppendLine(line), versionText);
            return help.ToString();
        }

        protected virtual void PrintExplanation(Action<string> printLine, string version)
        {
            printLine(SpecificHelpText);
            printLine("");
        }

        protected virtual void PrintReturnCodes(Action<int, string> printLine)
        {
            printLine(0, "success");
        }

        protected virtual void PrintExamples(Action<string> printLine, string version)
        {
        }
    }
}
