/*
 * Upload arguments extended with media metadata that matches MediaModel's properties except its
 * blob and node ids; the file fields and target come from UploadArgs.
 */
namespace CyleNo.Connector.Request
{
    public class UploadMediaArgs: UploadArgs
    {
        public long CreatedOn { get; set; }
        public double Latitude { get; set; }
        public int Length { get; set; }
        public double Longitude { get; set; }
        public string MediaID { get; set; }
        public string MediaSource { get; set; }
        public string MimeType { get; set; }
        public int Width { get; set; }
    }
}
