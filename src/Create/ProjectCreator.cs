/*
 * Creates a new project from parsed options. It validates them, fills in defaults for the output
 * directory and app name, and asks the create-project runner to build the project. Validation
 * failures print the message and usage and return the parsing error code; a runner failure returns
 * 1 and success returns 0.
 */
namespace Zenranix.MelroDex.Create;

using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using System;

[Service]
public class ProjectCreator : IProjectCreator
{
    private readonly ICreateProjectOptionsValidator optionsValidator;
    private readonly ICreateProjectRunner createProjectRunner;
    private readonly IFileSystem fileSystem;

    public ProjectCreator(
        ICreateProjectOptionsValidator optionsValidator,
        ICreateProjectRunner createProjectRunner,
        IFileSystem fileSystem)
    {
        this.optionsValidator = optionsValidator;
        this.createProjectRunner = createProjectRunner;
        this.fileSystem = fileSystem;
    }

    public int Create(CreateProjectOptions createProjectOptions)
    {
        var validationResult = this.optionsValidator.Validate(createProjectOptions);
        if (validationResult.Failed)
        {
            Console.WriteLine(validationResult.ErrorMessage.OriginalValue);
            Console.WriteLine(createProjectOptions.GetUsage());
            return ToolsetReturnCodes.ERROR_PARSING_OPTIONS;
        }

        // Without an output directory the current directory is used; without a name the app is
        // called 'App'.
        var outputDir = createProjectOptions.OutputDir ?? this.fileSystem.GetCurrentDirectory();
        var appName = createProjectOptions.AppName ?? "App";


        // UseMprV1 selects the binary database format; otherwise the mpr format is used.
        if (!this.createProjectRunner.Create(
            appName,
            outputDir,
            createProjectOptions.TargetFile,
            createProjectOptions.LanguageCode,
            createProjectOptions.SprintrProjectID,
            createProjectOptions.UseMprV1 ? DatabaseFormat.Binary : DatabaseFormat.Mpr))
        {
            Console.WriteLine("Failed to create project " + appName + ".");
            return 1;
        }

        Console.WriteLine("Done.");
        return 0;
    }
}
