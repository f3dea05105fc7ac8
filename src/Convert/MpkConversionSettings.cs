/*
 * Settings for converting mpk inputs into an output path, with validation that reads the file
 * system. Inputs are checked before the output, so a bad input is reported even when the output is
 * also invalid.
 */
namespace Zenranix.MelroDex.Convert;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenranix.Modeler.Utility;

public class MpkConversionSettings : IConversionSettings
{
    private readonly IFileSystem fileSystem;

    public MpkConversionSettings(IFileSystem fileSystem, IEnumerable<string> inputs, string output, bool checkForErrors)
    {
        this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        this.CheckForErrors = checkForErrors;
        // The inputs are copied into a list once, so Count and First in CheckOutput see the same
        // items. A null sequence fails here.
        this.Inputs = inputs.ToList();
        this.Output = output;
    }

    public IList<string> Inputs { get; }

    public string Output { get; }

    public bool CheckForErrors { get; }

    public void ThrowIfInvalid()
    {
        this.CheckInput();
        this.CheckOutput();
    }

    private void CheckInput()
    {
        foreach (var input in this.Inputs)
        {
            // Plain string equality runs before any existence test, so it also catches a directory
            // input equal to the output.
            if (input == this.Output)
            {
                throw new ConversionException($"The input file '{input}' cannot be the same as the output '{this.Output}'.");
            }

            // Directory inputs are accepted without checking their contents.
            if (this.fileSystem.DirectoryExists(input))
            {
                continue;
            }

            if (!this.fileSystem.FileExists(input))
            {
                throw new ConversionException($"The input file '{input}' does not exist.");
            }

            var extension = Path.GetExtension(input);
            // The comparison ignores case: "app.MPK" gives ".MPK", which lowers to ".mpk" and
            // passes.
            if (string.IsNullOrEmpty(extension) || extension.ToLower() != ".mpk")
            {
                throw new ConversionException($"The input file '{input}' is not an mpk file.");
            }
        }
    }

    private void CheckOutput()
    {
        // An output that is not an existing directory is treated as a target file. That is allowed
        // only for exactly one non-directory input, and only if the file does not already exist.
        if (!this.fileSystem.DirectoryExists(this.Output))
        {
            if (this.Inputs.Count != 1 || this.fileSystem.DirectoryExists(this.Inputs.First()))
            {
                throw new ConversionException("The output must be a directory because more than one input file or an input directory is specified.");
            }

            if (this.fileSystem.FileExists(this.Output))
            {
                throw new ConversionException($"The output file '{this.Output}' already exists.");
            }
        }

        // The parent must exist in both cases. For "build/app.mpk" with no "build" directory this
        // throws. A bare name like "app.mpk" has an empty parent, so the check is skipped.
        var directoryName = Path.GetDirectoryName(this.Output);
        if (!string.IsNullOrEmpty(directoryName) && !this.fileSystem.DirectoryExists(directoryName))
        {
            throw new ConversionException($"The output directory '{directoryName}' does not exist.");
        }
    }
}
