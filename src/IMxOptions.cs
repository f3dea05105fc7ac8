/*
 * Contract for option classes to produce verb-specific help text and usage text.
 */
namespace Zenranix.MelroDex
{
    public interface IMxOptions
    {
        string GetSpecificHelp(string optionsDescription, string versionText);

        string GetUsage();
    }
}
