/*
 * Compares stored object properties with local or remote attributes, and wraps inserts, deletes
 * and updates of SyncMetadata in the object repository table, each preceded by a caller action. It
 * also decides whether a file's content changed, first by timestamp and then by hash.
 */
using System;
using System.IO;

using log4net;

using CyleNo.WinApp.BLL.Persistent;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Utilities;

namespace CyleNo.WinApp.BLL.Extensions
{
    public static class ObjectPropertiesExtension
    {
        private static ILog _logger = LogManager.GetLogger("CyleNo.WinApp.BLL.Properties");

        /// <summary>
        /// Name and path are compared ignoring case under the current culture, while the state and
        /// the folder flag must match exactly; for example, Docs and docs count as the same name.
        /// </summary>
        public static bool IsEqualToLocalProperties(
            this ObjectProperties source,
            string name,
            string path,
            ObjectState state,
            bool isFolder)
        {
            return string.Equals(source.Name, name, StringComparison.CurrentCultureIgnoreCase)
                   && string.Equals(source.Path, path, StringComparison.CurrentCultureIgnoreCase) &&
                   source.State == state && source.IsFolder == isFolder;
        }

        /// <summary>
        /// Only the global hash (ignoring case), the state and the folder flag are compared; the
        /// name and path are not.
        /// </summary>
        public static bool IsEqualToRemoteProperties(
            this ObjectProperties source,
            string hash,
            ObjectState state,
            bool isFolder)
        {
            return string.Equals(source.GlobalHash, hash, StringComparison.CurrentCultureIgnoreCase)
                   && source.State == state && source.IsFolder == isFolder;
        }

        /// <summary>
        /// preAction runs before the insert and runs even if the insert then fails. It must not be
        /// null, since Invoke is called on it directly, so callers pass an empty lambda when there
        /// is nothing to do.
        /// </summary>
        public static bool AddIntoRepo(
            this SyncMetadata metadata,
            string metadataRepoId,
            Action preAction
            )
        {
            preAction.Invoke();
            return RepositoryTableFactory.CreateOrGetObjectRepositoryTable().InsertObjectProperties(
                                                                                    metadataRepoId,
                                                                                    metadata,
                                                                                    false);
        }

        public static bool RemoveFromRepo(
            this SyncMetadata metadata,
            string metadataRepoId,
            Action preAction
            )
        {
            preAction.Invoke();
            return RepositoryTableFactory.CreateOrGetObjectRepositoryTable().DeleteObjectProperties(
                                                                                  metadataRepoId,
                                                                                  metadata,
                                                                                  false);
        }

        public static bool UpdateInRepo(
            this SyncMetadata metadata,
            string metadataRepoId,
            Action preAction
            )
        {
            preAction.Invoke();
            return RepositoryTableFactory.CreateOrGetObjectRepositoryTable().UpdateObjectProperties(
                                                                                  metadataRepoId,
                                                                                  metadata,
                                                                                  false);
        }        

        /// <summary>
        /// An identical timestamp means no change, without hashing. Otherwise the file counts as
        /// changed only if the hash string differs, compared case-sensitively, so a file whose time
        /// changed but whose content hash is the same reports false.
        /// </summary>
        public static bool FileContentChanged(this SyncMetadata metadata, DateTime timeStamp, string md5)
        {
            if (metadata.LastModifiedOn == timeStamp)
            {
                return false;
            }
            return string.Compare(md5, metadata.MD5, false) != 0;
        }

        /// <summary>
        /// Reports no change for any directory.
        /// </summary>
        public static bool DirectoryChanged(this SyncMetadata metadata, string dirFullPath)
        {
            return false;
        }
    }
}
