/*
 * Integer result codes: 2 for option-parsing failure, 3 for conversion failure.
 */
namespace Zenranix.MelroDex.Convert
{
    public static class ConvertResultCodes
    {
        public const int ERROR_PARSING_OPTIONS = 2;
        public const int ERROR_CONVERT = 3;
    }
}
