/*
 * Settings for converting an existing app directory in place, holding the directory and whether to
 * run the error check.
 */
namespace Zenranix.MelroDex.Convert;

using Zenranix.Modeler.Utility;

public class InPlaceConversionSettings : IConversionSettings
{
    private readonly IFileSystem fileSystem;

    public string ProjectDirectory { get; }
    public bool CheckForErrors { get; }

    public InPlaceConversionSettings(IFileSystem fileSystem, string projectDirectory, bool checkForErrors)
    {
        this.fileSystem = fileSystem;
        this.ProjectDirectory = projectDirectory;
        this.CheckForErrors = checkForErrors;
    }

    /// <summary>
    /// Only existence of the directory is checked here. Finding exactly one mpr file inside it is
    /// left to DirectoryConverter.GetMprFilePath.
    /// </summary>
    public void ThrowIfInvalid()
    {
        if (!this.fileSystem.DirectoryExists(this.ProjectDirectory))
            throw new ConversionException($"The app directory '{this.ProjectDirectory}' does not exist.");
    }
}
