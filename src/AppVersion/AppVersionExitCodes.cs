namespace Zenranix.MelroDex.AppVersion
{
    /// <summary>
    /// Values are not contiguous; 4 also appears in ToolsetReturnCodes with a different meaning.
    /// </summary>
    public static class AppVersionExitCodes
    {
        /**
         * Distribution not enabled in project
         */
        public const int DistributionNotEnabled = 3;

        /**
         * version format not correct
         */
        public const int VersionFormatInvalid = 4;

        /**
         *  project is not based on solution
         */
        public const int NotBasedOnASolution = 5;

        /**
         * cannot save output file
         */
        public const int CannotSaveOutputFile = 9;

    }
}
