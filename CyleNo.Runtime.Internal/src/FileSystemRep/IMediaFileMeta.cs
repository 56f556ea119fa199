/*
 * Declares read-write media metadata tied to a node ID and a blob ID, with CreatedOn as a long,
 * MIME type, double coordinates, media identifiers, and length and width.
 */
namespace CyleNo.Runtime.Internal.FileSystemRep
{
    public interface IMediaFileMeta
    {
        long NodeID { get; set; }

        long BlobID { get; set; }

        long CreatedOn { get; set; }

        string MimeType { get; set; }

        double Latitude { get; set; }

        double Longitude { get; set; }

        string MediaID{ get; set; }

        string MediaSource { get; set; }

        int Length { get; set; }

        int Width { get; set; }
    }
}
