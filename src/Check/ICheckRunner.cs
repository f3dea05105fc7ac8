/*
 * Contract for a runner that takes CheckOptions and returns an int.
 */
namespace Zenranix.MelroDex.Check
{
    interface ICheckRunner
    {
        int Run(CheckOptions options);
    }
}
