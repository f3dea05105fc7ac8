/*
 * Lists the two output formats, json and xlsx, of a security overview export.
 */
using CommandLine;
using Zenranix.Common;
using Zenranix.MelroDex.Logging;

namespace Zenranix.MelroDex.ExportSecurityOverview
{
    public enum ExportFormatEnum
    {
        json,
        xlsx
    }
}
