/*
 * Request arguments for creating an item with the given name under one target, tagged with a
 * device id.
 */
namespace CyleNo.Connector.Request
{
    public class MkArgs : OneTargetArgs
    {
        public string name { get; set; }
        public string deviceId { get; set; }
    }
}
