/*
 * Group membership record: id, hash, groupId, permission and deleted go to JSON, while NodeId,
 * GroupID and UserGroupProviderID are kept in memory only.
 */
using Newtonsoft.Json;

namespace CyleNo.Connector.Model
{
    [JsonObject]
    public class GlobalGroupMember
    {
        [JsonProperty("id")]
        public long ID { get; set;}

        [JsonIgnore]
        public long NodeId { get; set; }

        [JsonProperty("hash")]
        public string Hash { get; set; }

        [JsonIgnore]
        public long GroupID { get; set; }

        [JsonIgnore]
        public int UserGroupProviderID { get; set; }

        /// <summary>
        /// Written under the JSON name groupId, although GroupID above is a separate property that
        /// is never serialized.
        /// </summary>
        [JsonProperty("groupId")]
        public long UserGroupID { get; set; }

        [JsonProperty("permission")]
        public byte Permission { get; set; }

        [JsonProperty("deleted")]
        public bool IsDeleted { get; set; }
    }
}
