using System;

namespace CyleNo.WinApp.BLL.Repository
{
    /// <summary>
    /// Describes a change reported by the server, identified by a fresh GUID uid.
    /// </summary>
    public class RemoteTaskProperty : TaskProperty
    {
        protected RemoteTaskProperty(string uid)
            : base(uid)
        {
        }

        /// <summary>
        /// isAdded true gives RemotelyAdded and false RemotelyDeleted: the callers pass their
        /// isAdded flag here, and false for an item gone from the server.
        /// </summary>
        public RemoteTaskProperty(long gId, string gHash, long gPId, string gPHash, string name, string parentRelativePath,
            long size, bool isFolder, string blobId, long revision, bool isAdded, bool isShared)
            : base(System.Guid.NewGuid().ToString())
        {
            init(gId, gHash, gPId, gPHash, name, parentRelativePath, size, isFolder, blobId, null, DateTime.Now,
                (int)(isAdded ? ObjectState.RemotelyAdded : ObjectState.RemotelyDeleted), revision, isShared);
        }

        /// <summary>
        /// Rebuilds a stored entry under its saved uid.
        /// </summary>
        public static RemoteTaskProperty Load(string uid, long gId, string gHash, long parentGId, string parentGHash,
            string name, string relativePath, long size, bool isFolder, string blobId, string md5, DateTime lastModified,
            int stateId, long revisionId, bool isSharedViaSharelink)
        {
            RemoteTaskProperty property = new RemoteTaskProperty(uid);
            property.init(gId, gHash, parentGId, parentGHash, name, relativePath, size, isFolder, blobId, md5, lastModified,
                stateId, revisionId, isSharedViaSharelink);

            return property;
        }
    }
}
