/*
 * Abstract node model that two serializers read: the DataContract serializer sees only DataMember
 * members and accepts FileModel and DirectoryModel subtypes, while Newtonsoft JSON follows the
 * JsonProperty and JsonIgnore attributes. Boolean flags set by callers are not written directly;
 * on JSON output they are folded into two computed integers. "perms" is built from the permission
 * flags and is zero for deleted nodes, and "attrs" ORs the favorite, shared and symlink flags into
 * CustomAttributes. Tags and Owner are read-only views of TagsList and OwnerGUID. Subclasses fill
 * their own fields through Extend and the protected setters.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace CyleNo.Connector.Model
{
    /// <summary>
    /// FileModel base class
    /// </summary>
    [Newtonsoft.Json.JsonObjectAttribute]
    [System.Runtime.Serialization.DataContract]
    [System.Runtime.Serialization.KnownType(typeof(FileModel))]
    [System.Runtime.Serialization.KnownType(typeof(DirectoryModel))]
    public abstract class ObjectModel
    {
        /// <summary>
        /// empty collection
        /// </summary>
        public static ObjectModel[] EmptySet = new ObjectModel[0];

       
        /// <summary>
        /// Gets or sets a list of tag.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonIgnore]
        public List<string> TagsList;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the hash.
        /// </summary>
        /// <value>The hash.</value>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "hash")]
        public string Hash { get; set; }

        /// <summary>
        /// Written to JSON as "dominator" and left out when null; the name Dominiator is used as it
        /// stands.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "dominator", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Dominiator { get; set; }

        /// <summary>
        /// Kept out of JSON under its own name; it reaches JSON only through the read-only Owner
        /// below.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string OwnerGUID { get; set; }

        /// <summary>
        /// Getter-only mirror of OwnerGUID, written as "owner" and omitted when OwnerGUID is null;
        /// it has no DataMember, so DataContract output lacks it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "owner", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Owner { get { return this.OwnerGUID; } }
        
        [Newtonsoft.Json.JsonProperty(PropertyName = "ownerName", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string OwnerName { get; set; }

        /// <summary>
        /// JSON only: like OwnerName, it has no DataMember, so the DataContract serializer skips
        /// it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "groupId", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string GroupID { get; set; }

        /// <summary>
        /// Gets or sets the parent's hash.
        /// </summary>
        /// <value>The parent's hash.</value>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "phash", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ParentHash { get; set; }

        /// <summary>
        /// Carried by neither serializer: it is JsonIgnore and has no DataMember.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsDirectory { get; set; }

        /// <summary>
        /// Gets the mime.
        /// </summary>
        /// <value>The mime.</value>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "mime")]
        public string Mime { get; protected set; }

        /// <summary>
        /// Only subclasses can set it; ToString reads it as seconds since the Unix epoch.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "ts")]
        public int ModifiedTimeStamp { get; protected set; }

        /// <summary>
        /// Last Accessed Time Stamp
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "lts")]
        public int LastAccessedTimeStamp { get; protected set; }
        
        /// <summary>
        /// Only subclasses set it, and it is hidden from JSON and absent from DataContract output.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string VolumeID { get; protected set; }

        /// <summary>
        /// Gets or sets the number of child folders contained in folder
        /// </summary>
        /// <value>The dirs.</value>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "dirs", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Dirs { get; set; }

        /// <summary>
        /// IsReadable and the other Is...able flags below are JSON-ignored; they reach JSON only
        /// through the bits they add to Permissions.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsReadable { get; set; }


        /// <summary>
        /// The internal setter lets code in this assembly set Size, while other callers can only
        /// read it.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "size")]
        public Int64 Size {get; internal set;}

        [Newtonsoft.Json.JsonIgnore]
        public bool IsUploadOrEditable { get; set; }



        [Newtonsoft.Json.JsonIgnore]
        public bool IsRenamable { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsCreatable { get; set; }


        [Newtonsoft.Json.JsonIgnore]
        public bool IsMovable { get; set; }


        [Newtonsoft.Json.JsonIgnore]
        public bool IsDeletable { get; set; }


        [Newtonsoft.Json.JsonIgnore]
        public bool IsPropEditable { get; set; }
        
        [Newtonsoft.Json.JsonIgnore]
        public bool IsShared { get; set; }

        /// <summary>
        /// Id and PId travel in JSON as "uId" and "pUId".
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "uId")]
        public long Id { get; set; }

        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "pUId")]
        public long PId { get; set; }

        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "revision")]
        public long Revision { get; set; }

        /// <summary>
        /// Still serialized as "lastRevision", but any code that uses it gets the Obsolete compiler
        /// warning.
        /// </summary>
        [Obsolete("Please use stateRevision")]
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "lastRevision")]
        public long LastRevision { get; set; }

        /// <summary>
        /// Holds System.IO file attributes; it has no DataMember and is JsonIgnore, so it travels
        /// with neither serializer.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public System.IO.FileAttributes Attributes { get; set; }
        

        /// <summary>
        /// When true, Permissions reports 0 whatever the individual permission flags say.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "deleted")]
        public bool IsDeleted { get; set; }

        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonProperty(PropertyName = "shareinfo", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Runtime.Interfaces.Responses.ShareLinkInfo ShareInfo { get; set; }

        /// <summary>
        /// Flag values are distinct powers of two, so they combine with OR; for example
        /// HasFavoriteTag | HasShareTag is 17.
        /// </summary>
        [Flags]
        public enum CustomFileAttributes
        {
            None = 0,
            HasFavoriteTag = 1,
            SystemDirectory = 2,
            TrashDirectory = 4,
            RecentDirectory = 8,
            HasShareTag = 16,
            FavoriteDirectory = 32,
            VisitedShareLinkDirectory = 64,
            MyShareDirectory = 128,
            PredefinedDirectory = 256,
            /// <summary>
            /// CustomFileAttributeValue also sets this bit when IsSymbolLink is true.
            /// </summary>
            SymbolLink = 512,//CYLENO-697-ADD symlink overlay

        }

        /// <summary>
        /// Base attribute set; JSON receives it only as "attrs", combined with the favorite, shared
        /// and symlink flags.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public CustomFileAttributes CustomAttributes { get; set; }

        /// <summary>
        /// Getter-only and not a DataMember, so it exists only in JSON output. Example: with
        /// CustomAttributes SystemDirectory (2), IsFavorite and IsShared true, the value is 2 | 1 |
        /// 16 = 19.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "attrs", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int CustomFileAttributeValue
        {
            get {
           
                // The enum is a value type, so the ORs below change this local copy and leave
                // CustomAttributes as it was.
                var attributeValue = this.CustomAttributes;
           
                if (IsSymbolLink)//CYLENO-697-ADD symlink overlay
                {
                    attributeValue |= CustomFileAttributes.SymbolLink;
                }

                if (IsFavorite)
                {
                    attributeValue |= CustomFileAttributes.HasFavoriteTag;
                }

                if (IsShared)
                {
                    attributeValue |= CustomFileAttributes.HasShareTag;
                }

                return (int)attributeValue; 
            }


        }

        /// <summary>
        /// Read is 1 and the other flags use bits 2 to 7, so each permission has its own bit.
        /// </summary>
        [Flags]
        public enum FilePermission
        {
            None = 0, EditProp = 1 << 2, UploadOrEdit = 1 << 3, Create = 1 << 4,Rename = 1 << 5, Move = 1 << 6, Delete = 1 << 7, Read = 1
        }
        /// <summary>
        /// Example: a node that is not deleted, with IsReadable and IsDeletable true, gives 1 | 128
        /// = 129.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "perms")]
        public int Permissions
        {
            get
            {
                var val = FilePermission.None;

                // A deleted node reports no permissions at all, even if its flags are still set.
                if (!IsDeleted)
                {

                    if (IsReadable)
                        val |= FilePermission.Read;

                    if (IsUploadOrEditable)
                        val |= FilePermission.UploadOrEdit;

                    if (IsCreatable)
                        val |= FilePermission.Create;

                    if (IsRenamable)
                        val |= FilePermission.Rename;

                    if (IsMovable)
                        val |= FilePermission.Move;

                    if (IsDeletable)
                        val |= FilePermission.Delete;

                    if (IsPropEditable)
                        val |= FilePermission.EditProp;


                }
                return (int)val;
            }
            // The setter discards every value, including one read from JSON, so the getter always
            // recomputes the value from the flags.
            set { }
        }


        /// <summary>
        /// JSON-ignored; in JSON it shows up only as the HasFavoriteTag bit in "attrs".
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsFavorite { get; set; }
        // CYLENO-697-ADD symlink overlay
        [System.Runtime.Serialization.DataMember]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsSymbolLink { get; set; }


        /// <summary>
        /// Returns a new array copied from TagsList, or null when the list is null or empty, so
        /// NullValueHandling.Ignore drops "tags" from the JSON; TagsList itself is JsonIgnore.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "tags", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string[] Tags
        {
            get
            {
                if (this.TagsList != null && this.TagsList.Count > 0)
                    return this.TagsList.ToArray();
                else
                    return null;
            }
        }
        #region helpers to calculate time

        /// <summary>
        /// Divides Utils.ToUnixTicks of the date by 1000 and casts the result to Int32; subclasses
        /// use it to fill the timestamp fields.
        /// </summary>
        protected Int32 getTS(DateTime targetDate)
        {
            return (Int32)(Utils.ToUnixTicks(targetDate) / 1000);
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the ObjectModel class
        /// </summary>
        public ObjectModel()
        {
            // Starting the lists empty lets Tags and the members of SharedWithGroups be read
            // without null checks on a new instance.
            this.TagsList = new List<string>();
            this.ShareInfo = null;
            this.CustomAttributes = CustomFileAttributes.None;
            this.SharedWithGroups = new List<GlobalGroupMemberDesc>();
        }
        #region common helpers
        /// <summary>
        /// Returns a string that represents the instance of FileModel object.
        /// </summary>
        /// <returns>A string that represents the instance of FileModel</returns>
        public override string ToString()
        {
            // ModifiedTimeStamp holds seconds since the Unix epoch.
            return "name: " + Name + ", hash: " + Hash + ", phash: " + ParentHash + ", ts : " + new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(ModifiedTimeStamp).ToString();
        }
        #endregion

        /// <summary>
        /// Extend Object From JSON
        /// </summary>
        /// <param name="extra"></param>
        abstract public void Extend(IDictionary<string, Object> extra);

        /// <summary>
        /// Public field without NullValueHandling, so JSON writes it even when empty; the
        /// DataContract serializer skips it because it has no DataMember.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("sharedWithGroups")]
        public List<GlobalGroupMemberDesc> SharedWithGroups;

        /// <summary>
        /// One entry of SharedWithGroups; its properties map to the JSON keys "id", "permission",
        /// "groupId" and "isDeleted".
        /// </summary>
        public class GlobalGroupMemberDesc
        {
            /// <summary>
            /// ID of the member.
            /// It can users or others groups or everyone. 
            /// It's depend of IsUserGroup flag and IdSpecific flags
            /// </summary>
            [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
            public long ID { get; set; }


            /// <summary>
            /// NXGroupPermission for this group                       
            /// </summary>
            [Newtonsoft.Json.JsonProperty(PropertyName = "permission")]
            public byte Permission { get; set; }

            
            /// <summary>
            /// ID of  user group. in case when the id flag  or all or both flags are marked
            /// </summary>
            [Newtonsoft.Json.JsonProperty(PropertyName = "groupId")]
            public long UserGroupID { get; set; }
            

            /// <summary>
            /// Flag indicating if this member is Deleted.
            /// </summary>
            [Newtonsoft.Json.JsonProperty(PropertyName = "isDeleted")]
            public bool IsDeleted { get; set; }
        }

    }
}
