/*
 * Contract for deleting private values from parsed options, returning an exit code.
 */
namespace Zenranix.MelroDex.PrivateValues.Delete
{
    interface IDeletePrivateValuesRunner
    {
        int Run(DeletePrivateValuesOptions options);
    }
}
