/*
 * Contract for a runner whose parameterless Run returns an int.
 */
namespace Zenranix.MelroDex.PrivateValues.Show
{
    interface IShowPrivateValuesRunner
    {
        int Run();
    }
}
