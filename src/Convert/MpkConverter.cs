/*
 * Converts one or more mpk packages. Each package is unpacked to a temporary directory, the
 * directory converter converts it, and the resulting project is packed back into an mpk at the
 * output location. An input may be a file or a directory; a directory contributes only the mpk
 * files directly inside it. When the output is an existing directory, each package keeps its input
 * file name inside it; otherwise the output is used as the target file path.
 */
namespace Zenranix.MelroDex.Convert;

using System;
using System.Collections.Generic;
using System.IO;
using Zenranix.CommandLine.Shared;
using Zenranix.Modeler.Utility;

[Service]
public class MpkConverter : IMpkConverter
{
    private readonly IFileSystem fileSystem;
    private readonly IMpkHandler mpkHandler;
    private readonly IDirectoryConverter directoryConverter;
    private readonly ITerminal terminal;

    public MpkConverter(IFileSystem fileSystem, IMpkHandler mpkHandler, IDirectoryConverter directoryConverter, ITerminal terminal)
    {
        this.fileSystem = fileSystem;
        this.mpkHandler = mpkHandler;
        this.directoryConverter = directoryConverter;
        this.terminal = terminal;
    }

    public void Convert(IEnumerable<string> inputs, string output, bool checkForErrors)
    {
        foreach (var input in inputs)
        {
            this.ConvertSingleInput(input, output, checkForErrors);
        }
    }

    private void ConvertSingleInput(string input, string output, bool checkForErrors)
    {
        if (this.fileSystem.DirectoryExists(input))
        {
            // Subdirectories are not searched. Each file found goes back through this method and
            // so takes the file branch below.
            foreach (var mpkFilePath in this.fileSystem.GetFilesInDirectory(input, "*.mpk", SearchOption.TopDirectoryOnly))
            {
                this.ConvertSingleInput(mpkFilePath, output, checkForErrors);
            }
        }
        else
        {
            var adjustedOutput = output;
            // Example: input 'a/App.mpk' with existing directory 'out' gives 'out/App.mpk'. If
            // 'out' is not a directory, it is used as the file path itself.
            if (this.fileSystem.DirectoryExists(adjustedOutput))
            {
                var fileName = Path.GetFileName(input) ?? throw new InvalidOperationException("The specified input file is not valid.");
                adjustedOutput = Path.Combine(adjustedOutput, fileName);
            }
            this.ConvertSinglePackage(input, adjustedOutput, checkForErrors);
        }
    }

    private void ConvertSinglePackage(string inputFilePath, string outputFilePath, bool checkForErrors)
    {
        // A random name under the system temp path gives this package its own unpack location.
        var temporaryDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        this.terminal.WriteLine($"Unpacking the input mpk file '{inputFilePath}'.");
        this.mpkHandler.UnpackMpk(inputFilePath, temporaryDirectory);

        try
        {
            var project = this.directoryConverter.Convert(temporaryDirectory, checkForErrors);

            this.terminal.WriteLine($"Exporting the output mpk file '{outputFilePath}'.");
            this.mpkHandler.CreateMpk(project, outputFilePath);
        }
        finally
        {
            this.terminal.WriteLine("Removing temporary files.");
            this.fileSystem.WithAllowedPath(temporaryDirectory, () => this.fileSystem.DeleteDirectory(temporaryDirectory));
        }

        this.terminal.WriteEmptyLine();
    }
}
