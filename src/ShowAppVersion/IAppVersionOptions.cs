/*
 * Options contract whose Validate reports its outcome as an int.
 */
namespace Zenranix.MelroDex.ShowAppVersion
{
    public interface IAppVersionOptions
    {
        int Validate();
    }
}
