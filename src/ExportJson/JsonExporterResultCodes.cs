namespace Zenranix.MelroDex.ExportJson
{
    //the numbers are left intentionally for backwards compatibility

    // ReSharper disable once InconsistentNaming
    public static class JsonExporterResultCodes
    {
        public const int WRONG_PROJECT_FILE = 1;
        public const int INVALID_UNIT_TYPES = 2;
        public const int UNKNOWN_EXPORT_ERROR = 3;
        /// <summary>
        /// Uses 4, the same value as ToolsetReturnCodes.ERROR_UNSUPPORTED_VERSION.
        /// </summary>
        public const int UNSUPPORTED_VERSION = 4;
    }
}
