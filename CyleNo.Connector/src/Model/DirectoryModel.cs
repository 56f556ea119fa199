/*
 * Describes one folder entry for the connector and supplies six shared predefined root folders:
 * trash, recent, favorite, own share links, visited share links and groups. Each root comes from
 * its own private factory. The factory calls the public constructor with fixed permission flags,
 * adds a tag, sets CustomAttributes bits and gives the root a one-level Path. Folder kinds are
 * recorded as short strings in TagsList: the IsRecycle, IsImage, IsVideo, IsDoc and IsMusic
 * setters add those tags, and only IsRecycle reads its tag back. The roots are built once, when
 * the type is initialized, and every caller shares the same mutable instances.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace CyleNo.Connector.Model
{
    [DataContract]
    [JsonObject]
    public class DirectoryModel : ObjectModel
    {
        /// <summary>
        /// Content-kind tags stored in TagsList; the matching Is... setters add them, and none of
        /// these four is ever read back here.
        /// </summary>
        private const string IMAGE_FOLDER_TAG = "image";
        private const string VIDEO_FOLDER_TAG = "video";
        private const string DOCUMENT_FOLDER_TAG = "doc";
        private const string MUSIC_FOLDER_TAG = "music";

        /// <summary>
        /// Tags placed on the predefined roots by the Construct factories; the trash tag is also
        /// the one IsRecycle tests for.
        /// </summary>
        private const string RECYCLE_FOLDER_TAG = "trash";
        private const string RECENT_FOLDER_TAG = "recent";
        private const string FAVORITE_FOLDER_TAG = "favorite";
        private const string OWN_SHARE_LINK_FOLDER_TAG = "myshare";
        private const string VISITED_SHARE_LINK_FOLDER_TAG = "vsl";
        private const string GROUP_FOLDER_TAG = "group";

        /// <summary>
        /// Display names of the predefined roots; each root's Path becomes the directory separator
        /// followed by this name.
        /// </summary>
        private const string TrashRootName = "Recyle Bin";
        private const string RecentRootName = "Recent";
        private const string VisitedShareLinkRootName = "Visited Share Links";
        private const string FavoriteRootName = "Favorite";
        private const string OwnShareLinkRootName = "Shared";
        private const string GroupRootName = "Groups";

        /// <summary>
        /// Builds the shared trash root. Its Hash and VolumeID are both the trash volume id, its
        /// parent hash is empty and its owner is null. Among the permission flags only isReadable
        /// is true, so it cannot be uploaded into, created in, renamed, moved or deleted.
        /// </summary>
        private static DirectoryModel ConstructTrashRoot()
        {
            // The timestamp is taken once here; because the roots are static, it records when the
            // type was initialized, not when a root is later read.
            DateTime date = DateTime.Now;
            DirectoryModel root = new DirectoryModel(TrashRootName, ResourceStrings.UserTrashVolumeId, string.Empty, null, date, ResourceStrings.UserTrashVolumeId, 0, 0, 0, true, true, false, false, false, false, false, false, false);
            root.TagsList.Add(RECYCLE_FOLDER_TAG);
            // The bits are OR-ed in, so both the trash kind and the predefined marker are set
            // without clearing any other bit.
            root.CustomAttributes |= CustomFileAttributes.TrashDirectory;
            root.CustomAttributes |= CustomFileAttributes.PredefinedDirectory;
            // Example: on Windows the separator is a backslash, giving a backslash followed by
            // "Recyle Bin"; on Unix-like systems it gives "/Recyle Bin".
            root.Path = System.IO.Path.DirectorySeparatorChar + root.Name;

            return root;
        }

        private static DirectoryModel ConstructRecentRoot()
        {
            DateTime date = DateTime.Now;
            // Same shape as the trash root, except that the isDeletable argument is true, so the
            // recent root can be deleted while the other write permissions stay false.
            DirectoryModel root = new DirectoryModel(RecentRootName, ResourceStrings.UserRecentVolumeId, string.Empty, null, date, ResourceStrings.UserRecentVolumeId, 0, 0, 0, true, true, false, false, false, false, true, false, false);
            root.TagsList.Add(RECENT_FOLDER_TAG);
            root.CustomAttributes |= CustomFileAttributes.RecentDirectory;
            root.CustomAttributes |= CustomFileAttributes.PredefinedDirectory;
            root.Path = System.IO.Path.DirectorySeparatorChar + root.Name;

            return root;
        }

        private static DirectoryModel ConstructFavoriteRoot()
        {
            DateTime date = DateTime.Now;
            // As with the recent root, isDeletable is true and the other write permissions stay
            // false.
            DirectoryModel root = new DirectoryModel(FavoriteRootName, ResourceStrings.UserFavoriteVolumeId, string.Empty, null, date, ResourceStrings.UserFavoriteVolumeId, 0, 0, 0, true, true, false, false, false, false, true, false, false);
            root.TagsList.Add(FAVORITE_FOLDER_TAG);
            root.CustomAttributes |= CustomFileAttributes.FavoriteDirectory;
            root.CustomAttributes |= CustomFileAttributes.PredefinedDirectory;
            root.Path = System.IO.Path.DirectorySeparatorChar + root.Name;

            return root;
        }

        private static DirectoryModel ConstructOwnShareLinkRoot()
        {
            DateTime date = DateTime.Now;
            // Read-only like the trash root, with its own volume id serving as both Hash and
            // VolumeID.
            DirectoryModel root = new DirectoryModel(OwnShareLinkRootName, ResourceStrings.UserOwnShareLinkVolumeId, string.Empty, null, date, ResourceStrings.UserOwnShareLinkVolumeId, 0, 0, 0, true, true, false, false, false, false, false, false, false);
            root.TagsList.Add(OWN_SHARE_LINK_FOLDER_TAG);
            root.CustomAttributes |= CustomFileAttributes.MyShareDirectory;
            root.CustomAttributes |= CustomFileAttributes.PredefinedDirectory;
            root.Path = System.IO.Path.DirectorySeparatorChar + root.Name;

            return root;
        }

        private static DirectoryModel ConstructVisitedShareLinkRoot()
        {
            DateTime date = DateTime.Now;
            // Uses the share link delegate volume id for both Hash and VolumeID; read-only like
            // the trash root.
            DirectoryModel root = new DirectoryModel(VisitedShareLinkRootName, ResourceStrings.ShareLinkDelegateVolumeId, string.Empty, null, date, ResourceStrings.ShareLinkDelegateVolumeId, 0, 0, 0, true, true, false, false, false, false, false, false, false);
            root.TagsList.Add(VISITED_SHARE_LINK_FOLDER_TAG);
            root.CustomAttributes |= CustomFileAttributes.VisitedShareLinkDirectory;
            root.CustomAttributes |= CustomFileAttributes.PredefinedDirectory;
            root.Path = System.IO.Path.DirectorySeparatorChar + root.Name;

            return root;
        }

        private static DirectoryModel ConstructGroupRoot()
        {
            DateTime date = DateTime.Now;
            DirectoryModel root = new DirectoryModel(GroupRootName, ResourceStrings.GroupDelegateVolumeId, string.Empty, null, date, ResourceStrings.GroupDelegateVolumeId, 0, 0, 0, true, true, false, false, false, false, false, false, false);
            root.TagsList.Add(GROUP_FOLDER_TAG);
            // Unlike the other roots, the group root gets no kind-specific CustomFileAttributes
            // bit, only PredefinedDirectory. Checks on CustomAttributes alone therefore cannot
            // tell it from other predefined roots; its tag and volume id can.
            root.CustomAttributes |= CustomFileAttributes.PredefinedDirectory;
            root.Path = System.IO.Path.DirectorySeparatorChar + root.Name;

            return root;
        }

        /// <summary>
        /// Returns 1 when the trash tag is in TagsList and 0 otherwise, so the getter never yields
        /// null. It is excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public int? IsRecycle
        {
            get
            {
                return TagsList.Contains(RECYCLE_FOLDER_TAG) ? 1 : 0;
            }
            set 
            {
                // A value that Utils.IsFalse treats as false is ignored, so the setter never
                // removes the tag: once set, it stays.
                if (Utils.IsFalse(value)) return;

                // The Contains check keeps TagsList free of duplicates when the setter runs more
                // than once.
                if (!TagsList.Contains(RECYCLE_FOLDER_TAG))
                    TagsList.Add(RECYCLE_FOLDER_TAG);
            }
        }

        /// <summary>
        /// Write-only tag setters: assigning a value not treated as false adds the matching tag
        /// once, and assigning false leaves TagsList as it was.
        /// </summary>
        [JsonIgnore]
        public int? IsImage
        {
            set 
            {
                if (Utils.IsFalse(value)) return;

                if (!TagsList.Contains(IMAGE_FOLDER_TAG))
                    TagsList.Add(IMAGE_FOLDER_TAG);
            }
        }

        [JsonIgnore]
        public int? IsVideo
        {
            set
            {
                if (Utils.IsFalse(value)) return;

                if (!TagsList.Contains(VIDEO_FOLDER_TAG))
                    TagsList.Add(VIDEO_FOLDER_TAG);
            }
        }

        [JsonIgnore]
        public int? IsDoc
        {
            set
            {
                if (Utils.IsFalse(value)) return;

                if (!TagsList.Contains(DOCUMENT_FOLDER_TAG))
                    TagsList.Add(DOCUMENT_FOLDER_TAG);
            }
        }

        [JsonIgnore]
        public int? IsMusic
        {
            set
            {
                if (Utils.IsFalse(value)) return;

                if (!TagsList.Contains(MUSIC_FOLDER_TAG))
                    TagsList.Add(MUSIC_FOLDER_TAG);
            }
        }

        /// <summary>
        /// Serialized as fileCount and folderCount, but settable only inside this assembly, for
        /// example through the constructor.
        /// </summary>
        [DataMember]
        [JsonProperty("fileCount")]
        public int FileCount { get; internal set; }
        [DataMember]
        [JsonProperty("folderCount")]
        public int FolderCount { get; internal set; }

        /// <summary>
        /// Builds a directory entry. The defaults grant every permission except property editing
        /// and sharing, while the predefined roots pass false for most of them.
        /// </summary>
        public DirectoryModel(
            string name, string hash, string parentHash, string ownerGUID, DateTime dateModified, string volumeId,
            long size = 0, int fileCount = 0, int folderCount = 0,
            bool hasSubDirectories = true, bool isReadable = true, bool isUploadable = true,
            bool isCreatable = true, bool isRenamable = true, bool isMovable = true,
            bool isDeletable = true, bool isPropEditable = false, bool isShared = false)
        {
            Name = name;
            Hash = hash;
            ParentHash = parentHash;
            OwnerGUID = ownerGUID;
            // Last access starts equal to the modification stamp, so a new entry reports one time
            // for both until LastAccessedTimeStamp is changed.
            ModifiedTimeStamp = getTS(dateModified);
            LastAccessedTimeStamp = ModifiedTimeStamp;
            VolumeID = volumeId;
            IsReadable = isReadable;
            IsUploadOrEditable = isUploadable;
            IsCreatable = isCreatable;
            IsRenamable = isRenamable;
            IsMovable = isMovable;
            IsShared = isShared;
            IsDeletable = isDeletable;
            IsPropEditable = isPropEditable;
            // Every entry built here gets the fixed mime "directory" and IsDirectory true.
            Mime = "directory";
            Size = size;
            FileCount = fileCount;
            FolderCount = folderCount;
            IsDirectory = true;
        }

        #region "Extra"
        /// <summary>
        /// Directories take nothing from the extra dictionary, unlike FileModel, which builds its
        /// Url from it.
        /// </summary>
        public override void Extend(IDictionary<string, dynamic> extra) { }
        #endregion
        #region "Predefined Folder"

        /// <summary>
        /// Static initializers run in textual order when the type is initialized, and each calls
        /// its factory once. The fields are public and not readonly, so a reassignment, or a change
        /// to a root's tags or attributes, is seen by every user.
        /// </summary>
        public static DirectoryModel TrashRoot = ConstructTrashRoot();
        public static DirectoryModel RecentRoot = ConstructRecentRoot();
        public static DirectoryModel FavoriteRoot = ConstructFavoriteRoot();
        public static DirectoryModel OwnShareLinkRoot = ConstructOwnShareLinkRoot();
        public static DirectoryModel VisitedShareLinkRoot = ConstructVisitedShareLinkRoot();
        public static DirectoryModel GroupRoot = ConstructGroupRoot();
        #endregion
    }
}
