/*
 * Describes one file entry, with optional error text, URLs for the file and thumbnail, a state
 * code and content and uuid identifiers. Three constructors cover a bare entry, an error-only
 * entry and a fully described file, and each marks the entry as not a directory. Extend then fills
 * Url from an extra dictionary.
 */
using Newtonsoft.Json;

using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace CyleNo.Connector.Model
{
    [DataContract]
    [JsonObject]
    public class FileModel : ObjectModel
    {
        /// <summary>
        /// Null string properties marked Ignore are left out of the JSON instead of being written
        /// as null.
        /// </summary>
        [DataMember]
        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; }

        [DataMember]
        [JsonProperty("hasTmb")]
        public bool HasThumbnail { get; set; }

        [DataMember]
        [JsonProperty("url", NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }

        [DataMember]
        [JsonProperty("tmbUrl", NullValueHandling = NullValueHandling.Ignore)]
        public string ThumbnailUrl { get; set; }

        [DataMember]
        [JsonProperty("state")]
        public short State { get; set; }

        [DataMember]
        [JsonProperty("contentId", NullValueHandling = NullValueHandling.Ignore)]
        public string ContentId { get; set; }

        [DataMember]
        [JsonProperty("uuid", NullValueHandling = NullValueHandling.Ignore)]
        public string UuId { get; set; }

        public FileModel()
        {
            this.IsDirectory = false;
        }

        /// <summary>
        /// Error-only entry: Hash and Mime become empty strings rather than null, and no permission
        /// flags are set.
        /// </summary>
        public FileModel(string name, string error)
        {
            Name = name;
            Hash = String.Empty;
            Mime = String.Empty;
            Error = error;
            IsDirectory = false;
        }

        public FileModel(
            string name, long size, DateTime dateModified, string hash, string parentHash, string ownerGUID,
            string volumeId = "", string mime = "", bool hasThumbnail = false,
            bool isReadable = true, bool isEditable = true, bool isRenamable = true,
            bool isMovable = true, bool isDeletable = true, bool isPropEditable = false, bool isShared = false)
        {
            Name = name;
            Mime = mime;
            Hash = hash;
            ParentHash = parentHash;
            OwnerGUID = ownerGUID;
            HasThumbnail = hasThumbnail;
            Size = size;
            // Last access starts equal to the modification stamp, as in DirectoryModel.
            ModifiedTimeStamp = getTS(dateModified);
            LastAccessedTimeStamp = ModifiedTimeStamp;
            VolumeID = volumeId;
            IsReadable = isReadable;
            IsUploadOrEditable = isEditable;
            IsRenamable = isRenamable;
            IsMovable = isMovable;
            IsDeletable = isDeletable;
            IsPropEditable = isPropEditable;
            IsShared = isShared;
            IsDirectory = false;
        }

        #region "Extra"
        /// <summary>
        /// Url becomes the baseUrl entry followed by Hash; for example, baseUrl "files/" and Hash
        /// "h1" give "files/h1". When baseUrl is missing, TryGetValue leaves url null and string
        /// concatenation treats it as empty, so Url is just the Hash.
        /// </summary>
        public override void Extend(System.Collections.Generic.IDictionary<string, object> extra)
        {
            object url;
            extra.TryGetValue("baseUrl", out url);
            Url = url + this.Hash;
        }
        #endregion
    }
}
