/*
 * Exit-code building blocks meant to be added together; for example, Get(FirstParameter,
 * FileNotFound) gives 10 + 1 = 11, and Get() with no codes gives 0 (Ok).
 */
using System.Linq;

namespace Zenranix.MelroDex.ExitCodes
{
    public static class MxExitCodes
    {
        public const int Ok = 0;
        public const int FileNotFound = 1;
        public const int MprTooOld = 2;
        public const int FirstParameter = 10;
        public const int SecondParameter = 20;
        public const int InvalidParameter = 30;
        public const int InputValidationError = 100;
        public const int OutputError = 200;
        public const int ExecutionError = 300;
        public const int VersionMismatch = 400;

        public static int Get(params int[] codes) => codes.Sum();
    }
}
