/*
 * Contract for unpacking an MPK file into a directory and creating one from a project.
 */
using Zenranix.Modeler.Core;

namespace Zenranix.MelroDex.Convert
{
    public interface IMpkHandler
    {
        void UnpackMpk(string mpkFilePath, string targetDirectory);

        void CreateMpk(IProject project, string mpkFilePath);
    }
}
