/*
 * A response that lists the object models it updated.
 */
using CyleNo.Connector.Model;
using System.Collections.Generic;

namespace CyleNo.Connector.Response
{
    public interface IUpdatedItems
    {
        IList<ObjectModel> Updated { get; }
    }
}
