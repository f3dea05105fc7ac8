/*
 * Contract for showing the Java version from parsed options, returning an exit code.
 */
using Zenranix.CommandLine.Shared;

namespace Zenranix.MelroDex.JavaVersion
{
    interface IShowJavaVersionRunner
    {
        int Run(ShowJavaVersionOptions options);
    }
}
