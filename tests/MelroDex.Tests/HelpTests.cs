/*
 * Checks that mx prints a verb's usage for --help and rejects an unknown verb.
 */
using Xunit;

namespace Zenranix.MelroDex.Tests;

public class HelpTests
{
    [Fact]
    public void VerbHelpPrintsTheVerbsUsage()
    {
        // No app is needed, so the temp directory serves as the working directory.
        var (_, output, _) = Mx.Run(Path.GetTempPath(), "check", "--help");

        Assert.StartsWith("Usage: mx check INPUT [", output);
        Assert.Contains("8    Best Practice recommendations found", output);
    }

    [Fact]
    public void UnknownVerbIsAParseError()
    {
        var (exitCode, output, _) = Mx.Run(Path.GetTempPath(), "frobnicate");

        Assert.NotEqual(0, exitCode);
        Assert.Contains("Verb 'frobnicate' is not recognized.", output);
        Assert.Contains("Try '--help' for more information.", output);
    }
}
