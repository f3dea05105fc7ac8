/*
 * The new modifier hides a Run member with this signature inherited from a base interface.
 */
namespace Zenranix.MelroDex.Module.Version
{
    public partial interface ISetModuleVersionRunner
    {
        new int Run(SetModuleVersionOptions options);
    }
}
