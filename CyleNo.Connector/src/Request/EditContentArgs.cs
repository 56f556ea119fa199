/*
 * Request arguments carrying new text content and its size for one target.
 */
namespace CyleNo.Connector.Request
{
    public class EditContentArgs : OneTargetArgs
    {
        public string content { get; set; }
        public long size { get; set; }
    }
}
