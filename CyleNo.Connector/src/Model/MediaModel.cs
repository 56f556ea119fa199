/*
 * Carries a media item's metadata: blob and node ids, creation stamp, coordinates, dimensions,
 * media id, source and mime type. Each property uses the same name for both the data contract and
 * the JSON serializers, and none holds any logic.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace CyleNo.Connector.Model
{
    [DataContract]
    [JsonObject]
    public class MediaModel
    {
        [DataMember]
        [JsonProperty("blobID")]
        public long BlobID { get; set; }

        [DataMember]
        [JsonProperty("createdOn")]
        public long CreatedOn { get; set; }

        /// <summary>
        /// Coordinates are doubles here, while GetMediaArgs takes long values for its search
        /// centre.
        /// </summary>
        [DataMember]
        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [DataMember]
        [JsonProperty("length")]
        public int Length { get; set; }

        [DataMember]
        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        [DataMember]
        [JsonProperty("mediaId")]
        public string MediaID { get; set; }

        [DataMember]
        [JsonProperty("mediaSource")]
        public string MediaSource { get; set; }

        [DataMember]
        [JsonProperty("mimeType")]
        public string MimeType { get; set; }

        [DataMember]
        [JsonProperty("nodeId")]
        public long NodeID { get; set; }

        [DataMember]
        [JsonProperty("width")]
        public int Width { get; set; }
    }
}
