/*
 * Visitor that is handed the object models a response holds.
 */
using CyleNo.Connector.Model;

namespace CyleNo.Connector.Response
{
    public interface IResponseModelVisitor
    {
        void Apply(ObjectModel model);
    }
}
