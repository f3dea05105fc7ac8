using CommandLine;

namespace Zenranix.MelroDex
{
    /// <summary>
    /// All three take the parser result and return help text as a string.
    /// </summary>
    public interface IAutoHelpProvider
    {
        // Call this method to provide help for options for a particular verb
        string GetOptionsHelp(ParserResult<object> parserResult);

        // Call this method to provide basic help for the toolset
        string GetToolsetHelp(ParserResult<object> parserResult);

        // Call this to get help with an error notification and basic usage of the utility
        string GetErrorAndUsage(ParserResult<object> parserResult);
    }
}
