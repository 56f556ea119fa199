/*
 * Maps paths relative to the user root onto metadata repository ids, which are lowercased full
 * paths under UserCommitMetaFullPath ending in the commit metadata file name, and maps those ids
 * back. It looks up a metadata entry by name or by relative path, with the entry's runtime path
 * set from its repo id. It also turns full paths into paths relative to the user root and builds
 * paths in the trash folder.
 */
using System;
using System.IO;
using System.Linq;

using log4net;

using CyleNo.WinApp.BLL.Persistent;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;
using CyleNo.WinApp.BLL.Utilities;

namespace CyleNo.WinApp.BLL.Extensions
{
    /// <summary>
    ///     Changed to method, named by MetadataXXX, etc...
    /// </summary>
    public static class WorkContextExtension
    {
        private static ILog _logger = LogManager.GetLogger(typeof (WorkContextExtension));

        /// <summary>
        /// Replaced by Well-Def Path
        /// </summary>
        /// <param name="fileSystemContext"></param>
        /// <param name="relativePath">The relative path. No / or \</param>
        /// <returns></returns>
        public static string GetMetadataRepoId(this UserFileSystemContext fileSystemContext, string relativePath)
        {
            // The id is lowercased, so two relative paths that differ only in letter case give the
            // same repo id.
            return WellDefPath.GetStaticFullPath(fileSystemContext.UserCommitMetaFullPath, relativePath,
                                                 Configurations.Instance.UserCommitMetaFileName).ToLower();
        }

        public static string ReverseRepoIdIntoRelativePath(this UserFileSystemContext fileSystemContext, string metaRepoId)
        {
            // Drops the file name with GetDirectoryName and cuts off the meta root by its length:
            // with meta root M, an id of M\docs\file gives \docs before normalising. Because ids
            // are lowercased, the relative path comes back in lower case.
            int cut = fileSystemContext.UserCommitMetaFullPath.Length;
            return WellDefPath.NormalizeRelativePath(Path.GetDirectoryName(metaRepoId).Substring(cut));
        }

        /// <summary>
        /// Gives the repo id that lists a folder's own children, built from its parent path plus
        /// its name, unlike GetMetadataRepoId, which takes the folder's path directly.
        /// </summary>
        public static string GetSelfMetadataRepoId(this UserFileSystemContext fileSystemContext, string parentRelativePath,
                                            string Name)
        {
            return WellDefPath.GetStaticFullPath(fileSystemContext.UserCommitMetaFullPath, parentRelativePath, Name,
                                                 Configurations.Instance.UserCommitMetaFileName).ToLower();
        }

        /// <summary>
        /// Same path as GetSelfMetadataRepoId but without the metadata file name, and not
        /// lowercased.
        /// </summary>
        public static string GetSelfMetadataRepoDir(this UserFileSystemContext fileSystemContext,
                                                      string parentReltivePath, string name)
        {
            return WellDefPath.GetStaticFullPath(fileSystemContext.UserCommitMetaFullPath, parentReltivePath, name);
        }

        public static SyncMetadata LookupMetadataByRelativePath(
            this UserFileSystemContext context,
            SyncMetadata rootMetadata,
            string fileOrDirRelativePath)
        {
            // A path that normalises to empty stands for the user root, which is looked up in no
            // repo, so the root metadata passed in is returned.
            fileOrDirRelativePath = WellDefPath.NormalizeRelativePath(fileOrDirRelativePath);
            if (fileOrDirRelativePath.Length == 0)
            {
                return rootMetadata;
            }

            // The path is split at its last separator: \docs\a.txt gives parent \docs and name
            // a.txt, which is then searched in the parent's repo.
            int lastIndexOfSlash = fileOrDirRelativePath.LastIndexOf(Path.DirectorySeparatorChar);

            string parentRelativePath = fileOrDirRelativePath.Substring(0, lastIndexOfSlash);
            string fileOrDirName = fileOrDirRelativePath.Substring(lastIndexOfSlash + 1);

            string metadataRepoId = context.GetMetadataRepoId(parentRelativePath);
            return context.LookupMetadataByName(metadataRepoId, fileOrDirName);
        }

        /// <summary>
        /// Run-time Query the Metadata and set the Path of the Metadata.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="metadataRepoId"></param>
        /// <param name="fileOrDirName"></param>
        /// <returns></returns>
        public static SyncMetadata LookupMetadataByName(this UserFileSystemContext context, string metadataRepoId, string fileOrDirName)
        {
            // Takes the first entry whose name matches ignoring case, so if two entries differ
            // only in case, the first one wins.
            var metadata =
                RepositoryTableFactory.CreateOrGetObjectRepositoryTable().LoadObjectProperties<SyncMetadata>(metadataRepoId, false)
                                      .Where(
                                             x =>
                                             string.Equals(
                                                           x.Name,
                                                           fileOrDirName,
                                                           StringComparison.CurrentCultureIgnoreCase)
                    ).FirstOrDefault();
            if (metadata != null)
            {
                // The runtime path is derived from the repo id, so it is in lower case whatever
                // the case on disk; nothing is set when no entry is found.
                metadata.SetRuntimePath(context.ReverseRepoIdIntoRelativePath(metadataRepoId));
            }

            return metadata;
        }

        public static string GetRelativePathToUserRoot(this UserFileSystemContext fileSystemContext, string fullPath)
        {
            fullPath = WellDefPath.NormalizeFullPath(fullPath);
            // Cuts the root by its length after normalising, so root C:\U and C:\U\docs give
            // \docs, keeping the leading separator.
            int cut = fileSystemContext.UserFileSystemLocation.Length;
            return fullPath.Substring(cut);
        }

        public static string GetFullPathInTrash(this UserFileSystemContext fileSystemContext, string blobId)
        {
            // A blob id of 0 or an empty id gets a fresh Guid as its name, so each such call gives
            // a different path; any other id is used as the name directly.
            if (blobId == "0" || blobId.Equals(""))
            {
                return fileSystemContext.UserTrashMetaFullPath + Path.DirectorySeparatorChar + Guid.NewGuid();
            } 

            return fileSystemContext.UserTrashMetaFullPath + Path.DirectorySeparatorChar + blobId;
            
        }
    }
}
