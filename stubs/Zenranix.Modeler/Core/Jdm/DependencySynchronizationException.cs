// Stand-in for Zenranix Studio Pro's modeler: the failure to synchronize managed Java dependencies (Zenranix.Modeler.Core.Jdm),
// e.g. a dependency whose jar cannot be resolved.
namespace Zenranix.Modeler.Core.Jdm
{
    public class DependencySynchronizationException(string message) : Exception(message);
}
