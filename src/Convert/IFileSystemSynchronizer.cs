/*
 * Contract for bringing the file system in line with a given project.
 */
using Zenranix.Modeler.Core;

namespace Zenranix.MelroDex.Convert
{
    public interface IFileSystemSynchronizer
    {
        void SynchronizeFileSystem(IProject project);
    }
}
