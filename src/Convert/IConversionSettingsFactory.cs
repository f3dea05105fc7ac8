/*
 * Builds conversion settings for two cases: packing input paths into an MPK output, or converting
 * a project directory in place. Either case can optionally check for errors.
 */
using System.Collections.Generic;

namespace Zenranix.MelroDex.Convert
{
    public interface IConversionSettingsFactory
    {
        IConversionSettings ForMpkConversion(IEnumerable<string> inputs, string output, bool checkForErrors);

        IConversionSettings ForInPlaceConversion(string projectDirectory, bool checkForErrors);
    }
}
