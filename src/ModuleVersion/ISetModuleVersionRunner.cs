namespace Zenranix.MelroDex.Module.Version
{
    public partial interface ISetModuleVersionRunner
    {
        int Run(SetModuleVersionOptions options);
    }
}
