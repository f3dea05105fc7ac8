namespace Zenranix.MelroDex.Module.Version
{
    public interface ISetModuleVersionRunner
    {
        int Run(SetModuleVersionOptions options);
    }
}
