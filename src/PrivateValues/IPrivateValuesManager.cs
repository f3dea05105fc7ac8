/*
 * Contract for listing all private values and deleting a given set, returning an int count.
 */
using System.Collections.Generic;

namespace Zenranix.MelroDex.PrivateValues
{
    interface IPrivateValuesManager
    {
        IEnumerable<PrivateValue> RetrieveAll();
        int Delete(IEnumerable<PrivateValue> privateValues);
    }
}
