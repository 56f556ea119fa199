/*
 * Request arguments for editing one target from a file path, device id and size.
 */
namespace CyleNo.Connector.Request
{
    public class EditArgs : OneTargetArgs
    {
        public string filePath { get; set; }
        public string deviceId { get; set; }
        public long size { get; set; }
    }
}
