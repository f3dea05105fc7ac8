/*
 * Bit-flag outcomes that combine by OR; OK, zero, means no flag is set.
 */
using System;

namespace Zenranix.MelroDex.Check
{
    [Flags]
    enum CheckExitCode
    {
        OK = 0,
        ERRORS = 1 << 0,
        WARNINGS = 1 << 1,
        DEPRECATIONS = 1 << 2,
        BEST_PRACTICE = 1 << 3,
        /// <summary>
        /// Equals 3, with bits 0 and 1 set.
        /// </summary>
        ERRORS_AND_WARNINGS = ERRORS | WARNINGS,
        ERRORS_WARNINGS_AND_DEPRECATIONS = ERRORS | WARNINGS | DEPRECATIONS
    }
}
