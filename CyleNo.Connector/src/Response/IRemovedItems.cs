/*
 * A response that lists the items it removed, as strings.
 */
using System.Collections.Generic;

namespace CyleNo.Connector.Response
{
    public interface IRemovedItems
    {
        IList<string> Removed { get; }
    }
}
