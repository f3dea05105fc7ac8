/*
 * Builds the two kinds of conversion settings, giving each the shared file system so that its
 * later ThrowIfInvalid call can query disk state. Neither method validates anything; callers must
 * call ThrowIfInvalid on the result themselves.
 */
namespace Zenranix.MelroDex.Convert;

using System.Collections.Generic;
using Zenranix.Modeler.Utility;

[Service]
public class ConversionSettingsFactory : IConversionSettingsFactory
{
    private readonly IFileSystem fileSystem;

    public ConversionSettingsFactory(IFileSystem fileSystem)
    {
        this.fileSystem = fileSystem;
    }

    /// <summary>
    /// The inputs are passed through unchanged; the settings object copies them into a list.
    /// </summary>
    public IConversionSettings ForMpkConversion(IEnumerable<string> inputs, string output, bool checkForErrors)
    {
        return new MpkConversionSettings(this.fileSystem, inputs, output, checkForErrors);
    }

    public IConversionSettings ForInPlaceConversion(string projectDirectory, bool checkForErrors)
    {
        return new InPlaceConversionSettings(this.fileSystem, projectDirectory, checkForErrors);
    }
}
