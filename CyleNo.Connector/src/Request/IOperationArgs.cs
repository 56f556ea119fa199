/*
 * Request arguments that hand their contents to a hash-rewriting visitor.
 */
namespace CyleNo.Connector.Request
{
    public interface IOperationArgs
    {
        void Accept(IOperationArgsVisitor visitor);
    }
}
