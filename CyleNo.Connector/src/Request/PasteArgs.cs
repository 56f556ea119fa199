/*
 * Paste request: Accept first maps the source targets through the base class, then maps the
 * destination dst with the same visitor.
 */
namespace CyleNo.Connector.Request
{
    public class PasteArgs : MultiTargetArgs
    {
        public string dst { get; set; }
        public int cut { get; set; }

        public override void Accept(IOperationArgsVisitor visitor)
        {
            base.Accept(visitor);
            dst = visitor.Apply(dst);
        }
    }
}
