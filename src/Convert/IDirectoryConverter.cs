/*
 * Contract for converting a project directory, optionally checking errors, and returning the
 * project.
 */
using Zenranix.Modeler.Core;

namespace Zenranix.MelroDex.Convert
{
    public interface IDirectoryConverter
    {
        IProject Convert(string projectDirectory, bool checkForErrors);
    }
}
