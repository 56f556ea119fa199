/*
 * A response that lists the object models it added.
 */
using CyleNo.Connector.Model;
using System.Collections.Generic;

namespace CyleNo.Connector.Response
{
    public interface IAddedItems
    {
        IList<ObjectModel> Added { get; }
    }
}
