/*
 * Runs the convert command. It validates the parsed options, prints a version banner, builds
 * conversion settings and dispatches to either mpk conversion or in-place directory conversion.
 * Option errors print the message and usage and return the parsing error code. Any exception
 * during conversion is printed and mapped to the conversion error code, and success returns 0.
 * In-place conversion adds the project directory as an allowed path and removes it afterwards.
 */
namespace Zenranix.MelroDex.Convert;

using System;
using System.Linq;
using Zenranix.CommandLine.Shared;
using Zenranix.Common.Util;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Internationalization;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Versioning;

[Service]
public class ProjectConverter : IProjectConverter
{
    private readonly IModelerVersionProvider modelerVersionProvider;
    private readonly IMpkConverter mpkConverter;
    private readonly IDirectoryConverter directoryConverter;
    private readonly IFileSystem fileSystem;
    private readonly IConversionSettingsFactory conversionSettingsFactory;
    private readonly ITerminal terminal;

    public ProjectConverter(
        IModelerVersionProvider modelerVersionProvider,
        IMpkConverter mpkConverter,
        IDirectoryConverter directoryConverter,
        IFileSystem fileSystem,
        IConversionSettingsFactory conversionSettingsFactory,
        ITerminal terminal)
    {
        this.modelerVersionProvider = modelerVersionProvider;
        this.mpkConverter = mpkConverter;
        this.directoryConverter = directoryConverter;
        this.fileSystem = fileSystem;
        this.conversionSettingsFactory = conversionSettingsFactory;
        this.terminal = terminal;
    }

    public int Convert(ConvertOptions convertOptions)
    {
        if (this.ValidateParsedOptions(convertOptions).Failed)
        {
            return ConvertResultCodes.ERROR_PARSING_OPTIONS;
        }

        this.terminal.WriteLine("This is mx convert, version " + this.modelerVersionProvider.GetVersionWithBuildNumber()
            + "." + Environment.NewLine);

        // The handlers are passed in: a ConversionException prints only its message, while any
        // other exception prints in full.
        var result = this.DoConvert(convertOptions, this.OnConversionException, this.OnException);
        this.terminal.WriteEmptyLine();

        // The finished message appears only on success; failures were already reported by the
        // handlers.
        if (result == 0)
        {
            this.terminal.WriteLine("mx convert finished.");
        }

        return result;
    }

    private int DoConvert(
        ConvertOptions convertOptions,
        Action<ConversionException> onConversionException,
        Action<Exception> onException)
    {
        try
        {
            var settings = this.ExtractSettings(convertOptions);
            // If the settings throw here, the exception falls into the catch blocks below and
            // yields the conversion error code.
            settings.ThrowIfInvalid();

            switch (settings)
            {
                case MpkConversionSettings mpkConversionSettings:
                    this.mpkConverter.Convert(mpkConversionSettings.Inputs, mpkConversionSettings.Output, mpkConversionSettings.CheckForErrors);
                    break;
                case InPlaceConversionSettings inPlaceConversionSettings:
                    this.ConvertInPlace(inPlaceConversionSettings);
                    break;
            }
        }
        catch (ConversionException e)
        {
            onConversionException(e);
            return ConvertResultCodes.ERROR_CONVERT;
        }
        catch (Exception e)
        {
            onException(e);
            return ConvertResultCodes.ERROR_CONVERT;
        }

        return 0;
    }

    private void OnConversionException(ConversionException e)
    {
        this.terminal.WriteLine("Conversion failed: " + e.Message);
    }

    private void OnException(Exception e)
    {
        this.terminal.WriteLine($"Conversion failed: {e}");
    }

    private Result ValidateParsedOptions(ConvertOptions convertOptions)
    {
        Result PrintAndFail(string failText)
        {
            this.terminal.WriteLine(failText);
            this.terminal.WriteLine(convertOptions.GetUsage());
            return Result.Failure(Localizations.NotI18n(failText));
        }

        // Example: with in-place mode, 'App' passes and 'A B' fails. Without it, 'a.mpk out'
        // passes, but 'a.mpk' alone fails because one argument is reserved for the output.
        var inputCount = convertOptions.Input.Count();
        if (convertOptions.ConvertInPlace)
        {
            if (inputCount == 0)
            {
                return PrintAndFail("No app directory specified for in-place conversion.");
            }

            if (inputCount > 1)
            {
                return PrintAndFail("When converting in-place, only a single app directory can be specified.");
            }

            return Result.Success();
        }

        if (inputCount < 2)
        {
            return PrintAndFail("No input or output specified.");
        }

        return Result.Success();
    }

    private IConversionSettings ExtractSettings(ConvertOptions convertOptions)
    {
        var input = convertOptions.Input.ToList();
        if (convertOptions.ConvertInPlace)
        {
            // Validation has already ensured there is exactly one input at this point.
            var projectDirectory = input.First();
            // Error checking is on unless the skip flag was given.
            return this.conversionSettingsFactory.ForInPlaceConversion(projectDirectory, checkForErrors: !convertOptions.SkipErrorCheck);
        }

        // Example: 'a.mpk b.mpk out' gives the inputs a.mpk and b.mpk and the output 'out'.
        var inputs = EnumerableUtil.SkipLast(input);
        var output = input.Last();
        return this.conversionSettingsFactory.ForMpkConversion(inputs, output, checkForErrors: !convertOptions.SkipErrorCheck);
    }

    private void ConvertInPlace(InPlaceConversionSettings inPlaceConversionSettings)
    {
        this.fileSystem.AddAllowedPath(inPlaceConversionSettings.ProjectDirectory);
        try
        {
            this.directoryConverter.Convert(inPlaceConversionSettings.ProjectDirectory, inPlaceConversionSettings.CheckForErrors);
        }
        finally
        {
            this.fileSystem.RemoveAllowedPath(inPlaceConversionSettings.ProjectDirectory);
        }
    }
}
