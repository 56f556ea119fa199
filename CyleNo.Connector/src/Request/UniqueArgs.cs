/*
 * Request arguments asking for a unique name under one target, given as a name and an extension.
 */
namespace CyleNo.Connector.Request
{
    public class UniqueArgs: OneTargetArgs
    {
        public string name { get; set; }
        public string extension { get; set; }
    }
}
