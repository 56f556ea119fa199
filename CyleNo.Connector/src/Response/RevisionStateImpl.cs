/*
 * Plain holder for revision ids, item counts and trash and snapshot usage, read and written under
 * the JSON names shown; every value starts at zero.
 */
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public class RevisionStateImpl : IHasRevisionState
    {
        [JsonProperty("fileCount")]
        public int FileCount { get; set; }

        [JsonProperty("folderCount")]
        public int FolderCount { get; set; }

        [JsonProperty("globalGroupRevisionID")]
        public long GlobalGroupRevisionID { get; set; }

        [JsonProperty("revisionId")]
        public long RevisionID { get; set; }

        [JsonProperty("sharelinkRevisionID")]
        public long SharelinkRevisionID { get; set; }

        [JsonProperty("snapshotUsage")]
        public long SnapshotUsage { get; set; }

        [JsonProperty("trashUsage")]
        public long TrashUsage { get; set; }

        /// <summary>
        /// Shared and mutable, and not readonly: a property change or a reassignment affects every
        /// user. RevisionStateResponse's parameterless constructor creates its own instance instead
        /// of using this one.
        /// </summary>
        public static RevisionStateImpl DefaultInstance = new RevisionStateImpl();
    }
}
