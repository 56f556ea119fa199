using System;

namespace CyleNo.WinApp.BLL.Repository
{
    /// <summary>
    /// The last synced state of one item, kept in its parent folder's commit-meta file.
    /// </summary>
    public class SyncMetadata : ObjectProperties
    {
        protected SyncMetadata(string uid)
            : base(uid)
        {
        }

        /// <summary>
        /// Takes the item from the task property. A non-zero or non-null argument replaces the
        /// property's own value; 0 and null keep it. The metadata is in the Normal state.
        /// </summary>
        public SyncMetadata(TaskProperty property, long gId, string gHash, string blobId, string md5,
            DateTime? lastModified, long size, long revision)
            : base(System.Guid.NewGuid().ToString())
        {
            init(gId != 0 ? gId : property.GlobalId,
                gHash ?? property.GlobalHash,
                property.GlobalPId,
                property.GlobalPHash,
                property.Name,
                property.Path,
                size != 0 ? size : property.Size,
                property.IsFolder,
                blobId ?? property.BlobId,
                md5 ?? property.MD5,
                lastModified ?? property.LastModifiedOn,
                (int)ObjectState.Normal,
                revision != 0 ? revision : property.Revision,
                property.IsSharedViaSharelink);
        }

        /// <summary>
        /// Sets the parent's relative path found at run time, which may differ from the stored one.
        /// </summary>
        public void SetRuntimePath(string parentRelativePath)
        {
            Path = parentRelativePath;
        }

        /// <summary>
        /// Records new content; the caller saves it with UpdateInRepo.
        /// </summary>
        public void Update(DateTime timeStamp, string blobId, string md5, long size)
        {
            LastModifiedOn = timeStamp;
            BlobId = blobId;
            MD5 = md5;
            Size = size;
        }

        /// <summary>
        /// Rebuilds a stored entry under its saved uid.
        /// </summary>
        public static SyncMetadata Load(string uid, long gId, string gHash, long parentGId, string parentGHash,
            string name, string relativePath, long size, bool isFolder, string blobId, string md5, DateTime lastModified,
            int stateId, long revisionId, bool isSharedViaSharelink)
        {
            SyncMetadata metadata = new SyncMetadata(uid);
            metadata.init(gId, gHash, parentGId, parentGHash, name, relativePath, size, isFolder, blobId, md5, lastModified,
                stateId, revisionId, isSharedViaSharelink);

            return metadata;
        }
    }
}
