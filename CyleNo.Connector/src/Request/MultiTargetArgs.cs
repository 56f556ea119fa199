/*
 * Base for requests naming several targets; Accept passes each target through the visitor and
 * replaces the array with the results.
 */
using System.Linq;

namespace CyleNo.Connector.Request
{
    public class MultiTargetArgs : IOperationArgs
    {
        public string[] targets { get; set; }

        public virtual void Accept(IOperationArgsVisitor visitor)
        {
            // Order and length are kept, and Select throws ArgumentNullException if targets is
            // null.
            targets = targets.Select((x) => visitor.Apply(x)).ToArray();
        }
    }
}
