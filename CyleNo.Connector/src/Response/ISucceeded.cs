/*
 * A response that lists the entries that succeeded, as strings.
 */
using System.Collections.Generic;

namespace CyleNo.Connector.Response
{
    public interface ISucceeded
    {
        IList<string> Succeeded { get; }
    }
}
