/*
 * Visitor that maps one hash string to another for request arguments.
 */
namespace CyleNo.Connector.Request
{
    public interface IOperationArgsVisitor
    {
        // 対象のハッシュに対して演算を施す
        string Apply(string hash);

    }
}
