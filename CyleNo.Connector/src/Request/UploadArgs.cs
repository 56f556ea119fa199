/*
 * Request arguments for uploading a local file into one target, with an optional stage number and
 * a nullable size.
 */
namespace CyleNo.Connector.Request
{
    public class UploadArgs : OneTargetArgs
    {
        public string filePath { get; set; }
        public string fileName { get; set; }
        public int? stage { get; set; }
        public string deviceId { get; set; }
        public long? size { get; set; }
    }
}
