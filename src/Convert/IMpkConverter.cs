/*
 * Contract that converts several input paths into one output, optionally checking errors.
 */
using System.Collections.Generic;

namespace Zenranix.MelroDex.Convert
{
    public interface IMpkConverter
    {
        void Convert(IEnumerable<string> inputs, string output, bool checkForErrors);
    }
}
