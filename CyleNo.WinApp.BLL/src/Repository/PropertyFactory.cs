using System;
using CyleNo.WinApp.BLL.Events;
using CyleNo.WinApp.BLL.Extensions;

namespace CyleNo.WinApp.BLL.Repository
{
    /// <summary>
    /// Builds the properties of local change tasks, and rebuilds stored properties of any kind.
    /// </summary>
    public static class PropertyFactory
    {
        public static LocalTaskProperty MakeLocallyAddedEventProp(string name, string relativePath, bool isFolder)
        {
            return new LocalTaskProperty(name, relativePath, isFolder, ObjectState.LocallyAdded);
        }

        /// <summary>
        /// A file whose name ends with the placeholder postfix holds no content of its own: it is
        /// marked LocallyFreedup instead of LocallyModified.
        /// </summary>
        public static LocalTaskProperty MakeLocallyModifiedItemProp(string name, string relativePath, bool isFolder)
        {
            bool isPlaceholder = !isFolder &&
                name.EndsWith(Settings.Default.FilePlaceholderPostFix, StringComparison.OrdinalIgnoreCase);

            return new LocalTaskProperty(name, relativePath, isFolder,
                isPlaceholder ? ObjectState.LocallyFreedup : ObjectState.LocallyModified);
        }

        public static LocalTaskProperty MakeLocallyDeletedItemProp(string name, string relativePath, bool isFolder)
        {
            return new LocalTaskProperty(name, relativePath, isFolder, ObjectState.LocallyDeleted);
        }

        public static LocalTaskProperty MakeLocallyRenamedItemProp(string newName, string oldName, string relativePath, bool isFolder)
        {
            return new LocalTaskProperty(newName, oldName, relativePath, isFolder);
        }

        /// <summary>
        /// Builds a SyncMetadata or a SyncActivity when asked to, otherwise a task property: a
        /// LocalTaskProperty for a local state and a RemoteTaskProperty for a remote one.
        /// </summary>
        public static ObjectProperties Load(bool isMetadata, bool isSyncActivity, string uid, long gId, string gHash,
            long gpId, string gpHash, string name, string path, long size, bool folder, string blobId, string md5,
            DateTime lastModified, int stateId, bool isShared, long revision)
        {
            if (isMetadata)
            {
                return SyncMetadata.Load(uid, gId, gHash, gpId, gpHash, name, path, size, folder, blobId, md5,
                    lastModified, stateId, revision, isShared);
            }

            if (isSyncActivity)
            {
                return SyncActivity.Load(uid, gId, gHash, gpId, gpHash, name, path, size, folder, blobId, md5,
                    lastModified, stateId, revision, isShared);
            }

            if (((ObjectState)stateId).IsLocalTask())
            {
                return LocalTaskProperty.Load(uid, gId, gHash, gpId, gpHash, name, path, size, folder, blobId, md5,
                    lastModified, stateId, revision);
            }

            return RemoteTaskProperty.Load(uid, gId, gHash, gpId, gpHash, name, path, size, folder, blobId, md5,
                lastModified, stateId, revision, isShared);
        }
    }
}
