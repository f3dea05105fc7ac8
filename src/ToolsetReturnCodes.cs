/*
 * Exit codes shared across the toolset: 2 for command-line parsing errors and 4 for an unsupported
 * version.
 */
namespace Zenranix.MelroDex
{
    public static class ToolsetReturnCodes
    {
        // command-line parsing error
        public const int ERROR_PARSING_OPTIONS = 2;

        public const int ERROR_UNSUPPORTED_VERSION = 4;

    }
}
