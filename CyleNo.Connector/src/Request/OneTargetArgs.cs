/*
 * Base for requests naming one target; Accept replaces the target with the visitor's result and
 * passes it on even when it is null.
 */
namespace CyleNo.Connector.Request
{
    public class OneTargetArgs : IOperationArgs
    {
        public string target { get; set; }

        public virtual void Accept(IOperationArgsVisitor visitor)
        {
            target = visitor.Apply(target);
        }
    }
}
