/*
 * Creates, updates and deletes synced files and directories by renaming through a name ending in
 * the configured temporary extension, and records the result as SyncMetadata in the metadata
 * repository. The public operations, apart from the DeleteJust helpers, log exceptions instead of
 * throwing them, and their catch blocks move renamed items back where they can. Deleting a
 * directory makes two passes: the first moves tracked, unchanged files into the trash, and the
 * second removes emptied directories, deepest first, with their metadata. Progress state lives in
 * fields shared by the passes.
 */
using System.ComponentModel;
using log4net;
using CyleNo.WinApp.BLL.Extensions;
using CyleNo.WinApp.BLL.Persistent;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;
using CyleNo.WinApp.BLL.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Timers;

namespace CyleNo.WinApp.BLL.Operations
    {
    public class SafeFileMethods
        {
        private readonly UserFileSystemContext _fileSystemContext;

        /// <summary>
        /// Turns on progress reporting for the recursive file pass; total is the expected item
        /// count and is clamped to at least 1 so the percentage division never divides by zero, and
        /// the counter restarts at 0.
        /// </summary>
        public void EnableProgressReport(BackgroundWorker worker, int total = 1)
            {
            _worker = worker;
            _enableProgressReport = true;
            _totalItems = total > 0 ? total : 1;
            _progress = 0;
            }
        public void DisableProgressReport()
            {
            _worker = null;
            _enableProgressReport = false;
            }

        private BackgroundWorker _worker;
        private int _totalItems;
        private bool _enableProgressReport;
        private int _progress;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SafeFileMethods));

        public SafeFileMethods(UserFileSystemContext fileSystemContext)
            {
            _fileSystemContext = fileSystemContext;
            }

        /// <summary>
        /// Creates the directory under the temporary name and renames it to the target only once it
        /// exists, then records metadata with the directory timestamp and the task revision; the
        /// result stays null when creating or renaming fails.
        /// </summary>
        public SyncMetadata CreateDirectory(ActionInputParams input)
            {
            SyncMetadata syncMetadata = null;
            var tmpName = input.TargetFullPath + Configurations.Instance.SystemTmpExtension;
            try
                {
                Directory.CreateDirectory(tmpName);
                Directory.Move(tmpName, input.TargetFullPath);
                syncMetadata = new SyncMetadata(input.TaskProp, 0, null, null, null,
                    ContentHash.RetrieveDirectoryTimeStamp(input.TargetFullPath),
                    0,
                    input.TaskProp.Revision);
                syncMetadata.AddIntoRepo(input.MetadataRepoId, () => { });
                ZeroPenaltyLogger.ZPDebug(_logger, () => "Success");
                }
            catch (Exception e)
                {
                if (Directory.Exists(tmpName))
                    {
                    Directory.Delete(tmpName);
                    }
                ZeroPenaltyLogger.ZPError(_logger, e);
                }
            return syncMetadata;
            }

        public SyncMetadata CreateFile(ActionInputParams input, string candidate)
            {
            SyncMetadata syncMetadata = null;
            var tmpName = input.TargetFullPath + Configurations.Instance.SystemTmpExtension;
            // Hash and timestamp are read from the candidate before it is moved, so the metadata
            // describes exactly the content placed at the target.
            var hash = ContentHash.GenerateFileContentHash(candidate);
            var modifiedTime = ContentHash.RetrieveFileTimeStamp(candidate);
            
            try
                {
                File.Move(candidate, tmpName);
                File.Move(tmpName, input.TargetFullPath);
                syncMetadata = new SyncMetadata(input.TaskProp, 0, null, null, hash,
                    modifiedTime, // Here use the client date
                    0,
                    input.TaskProp.Revision);
                syncMetadata.AddIntoRepo(input.MetadataRepoId, () => { });
                ZeroPenaltyLogger.ZPDebug(_logger, () => "Success");
                }
            catch (Exception e)
                {
                // rollback
                if (File.Exists(tmpName))
                    {
                    // If the second rename failed, the file still sits at the temporary name and
                    // is returned to the candidate path.
                    File.Move(tmpName, candidate);
                    }
                ZeroPenaltyLogger.ZPError(_logger, e);
                }
            return syncMetadata;
            }

        public SyncMetadata UpdateFile(ActionInputParams input, string candidate)
            {
            SyncMetadata syncMetadata = null;
            var tmpName = input.TargetFullPath + Configurations.Instance.SystemTmpExtension;
            var hash = ContentHash.GenerateFileContentHash(candidate);
            var modifiedTime = ContentHash.RetrieveFileTimeStamp(candidate);

            // The old copy gets the temporary extension twice, so its name never collides with
            // tmpName used for the incoming candidate.
            var oldName = tmpName + Configurations.Instance.SystemTmpExtension;

            try
                {
                // The existing target is moved aside before the candidate is moved into its place,
                // and deleted once the candidate is there.
                File.Move(input.TargetFullPath, oldName);
                File.Move(candidate, tmpName);
                File.Move(tmpName, input.TargetFullPath);
                File.Delete(oldName);
                // Metadata takes the candidate's timestamp and hash but the blob id and size from
                // the task properties; the same object is then written back and returned.
                input.TargetMetadata.Update(modifiedTime, input.TaskProp.BlobId, hash, input.TaskProp.Size);
                input.TargetMetadata.UpdateInRepo(input.MetadataRepoId, () => { });
                syncMetadata = input.TargetMetadata;
                ZeroPenaltyLogger.ZPDebug(_logger, () => "Success");
                }
            catch (Exception e)
                {
                // rollback
                if (File.Exists(tmpName))
                    {
                    File.Move(tmpName, candidate);
                    }
                // The old copy is restored only when the target name is free, so a candidate that
                // already reached the target is not overwritten by it.
                if (File.Exists(oldName) && !File.Exists(input.TargetFullPath))
                    {
                    File.Move(oldName, input.TargetFullPath);
                    }
                ZeroPenaltyLogger.ZPError(_logger, e);
                }
            return syncMetadata;
            }

        /// <summary>
        /// Renames the target to the temporary name before deleting it and removing its metadata
        /// from the repository; returns true only when all three steps succeed.
        /// </summary>
        public bool DeleteFile(ActionInputParams input)
            {
            var ok = false;
            var tmpName = input.TargetFullPath + Configurations.Instance.SystemTmpExtension;
            try
                {
                File.Move(input.TargetFullPath, tmpName);
                File.Delete(tmpName);
                input.TargetMetadata.RemoveFromRepo(input.MetadataRepoId, () => { });
                ok = true;
                ZeroPenaltyLogger.ZPDebug(_logger, () => "Success");
                }
            catch (Exception e)
                {
                // The file gets its name back only when the delete did not happen and the target
                // name is still free.
                if (File.Exists(tmpName) && !File.Exists(input.TargetFullPath))
                    {
                    // rollback: the file goes back to its name
                    File.Move(tmpName, input.TargetFullPath);
                    }
                ZeroPenaltyLogger.ZPError(_logger, e);
                }
            return ok;
            }

        /// <summary>
        /// Runs the file pass before the directory pass, because a directory is removed only once
        /// its files are gone; errors on single items are logged inside the passes, so true does
        /// not mean every item was removed.
        /// </summary>
        public bool DeleteDirectory(ActionInputParams input)
            {
            var ok = false;
            try
                {
                DisableProgressReport();
                CleanSubFilesRecursively(input.TargetFullPath, input.TargetMetadata);
                CleanSubDirectoriesRecursively(input.TargetFullPath, input.TargetMetadata, input.MetadataRepoId);
                ok = true;
                }
            catch (Exception e)
                {
                ZeroPenaltyLogger.ZPError(_logger, e);
                }
            return ok;
            }

        /// <summary>
        /// Deletes after a rename to the temporary name; unlike the public operations above,
        /// exceptions here reach the caller.
        /// </summary>
        public void DeleteJustFile(string fullpath)
            {
            var tmpName = fullpath + Configurations.Instance.SystemTmpExtension;
            File.Move(fullpath, tmpName);
            File.Delete(tmpName);
            }

        /// <summary>
        /// Puts the file into the trash under a name built from its blob id; when a trash entry for
        /// that blob id already exists, the renamed file is deleted instead.
        /// </summary>
        private void MoveJustFileIntoTrash(string fullPath, SyncMetadata metadata)
            {
            var tmpName = fullPath + Configurations.Instance.SystemTmpExtension;
            File.Move(fullPath, tmpName);
            var trashFullPath = _fileSystemContext.GetFullPathInTrash(metadata.BlobId.ToString());
            if (!File.Exists(trashFullPath))
                {
                File.Move(tmpName, trashFullPath);
                }
            else
                {
                DeleteJustFile(tmpName);
                }
            }

        /// <summary>
        /// Directory.Delete without the recursive flag throws unless the directory is empty.
        /// </summary>
        public void DeleteJustDirectory(string fullpath)
            {
            var tmpName = fullpath + Configurations.Instance.SystemTmpExtension;
            Directory.Move(fullpath, tmpName);
            Directory.Delete(tmpName);
            }

        /// <summary>
        /// Loads the metadata entries stored for this directory's contents and gives each the
        /// directory's relative path as runtime path, so they can be matched by name against what
        /// is on disk.
        /// </summary>
        private void CleanSubFilesRecursively(string dirFullPath, SyncMetadata dirMetadata)
            {                       
            var repo = RepositoryTableFactory.CreateOrGetObjectRepositoryTable();
            var dirContentRepoId = _fileSystemContext.GetSelfMetadataRepoId(dirMetadata.Path, dirMetadata.Name);
            var subSyncMetas = repo.LoadObjectProperties<SyncMetadata>(dirContentRepoId, false);
            foreach (var sub in subSyncMetas)
                {
                sub.SetRuntimePath(WellDefPath.NormalizeRelativePath(dirMetadata.Path + Path.DirectorySeparatorChar + dirMetadata.Name));
                }
            var subFilesInDir = Directory.GetFiles(dirFullPath);

                foreach (var subFile in subFilesInDir)
                    {
                    // Disk names are matched to metadata names ignoring case under the current
                    // culture; files with no metadata entry are left untouched.
                    var subMetadata = subSyncMetas.Where(x => string.Equals(x.Name, Path.GetFileName(subFile), StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                    if (subMetadata == null) continue; // case: in case users created new subdir

                    var subLastWriteTime = ContentHash.RetrieveFileTimeStamp(subFile);
                    var subHash = ContentHash.GenerateFileContentHash(subFile);
                    // Only a file whose timestamp and hash FileContentChanged does not flag is
                    // moved to the trash and dropped from the repository; a flagged file stays on
                    // disk, which keeps its directory from being removed later.
                    if (!subMetadata.FileContentChanged(subLastWriteTime, subHash))
                        {
                        try
                            {
                            MoveJustFileIntoTrash(subFile, subMetadata);
                            subMetadata.RemoveFromRepo(dirContentRepoId, () => { });
                            }
                        catch (Exception e)
                            {
                            _logger.Error(e);
                            }
                        }

                    // Every file that has a metadata entry counts toward progress, moved or not;
                    // for example 3 counted files with a total of 4 report 3*100/4 = 75.
                    if (_enableProgressReport)
                        {
                        _progress += 1;
                        _worker.ReportProgress((_progress * 100) / _totalItems);
                        }
                    }

                var subDirList = Directory.GetDirectories(dirFullPath);
                foreach (var subDirPath in subDirList)
                    {
                    var subDirMetadata = subSyncMetas.Where(x => string.Equals(x.Name, Path.GetFileName(subDirPath), StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                    if (subDirMetadata == null) continue;
                    CleanSubFilesRecursively(subDirPath, subDirMetadata);
                    }

            }
        /// <summary>
        /// dirContentMetadataRepoId is the repository of the parent directory, where this
        /// directory's own metadata entry lives and from which it is removed on success.
        /// </summary>
        private void CleanSubDirectoriesRecursively(string dirFullPath, SyncMetadata dirMetadata, string dirContentMetadataRepoId)
            {
            var repo = RepositoryTableFactory.CreateOrGetObjectRepositoryTable();
            var dirContentRepoId = _fileSystemContext.GetSelfMetadataRepoId(dirMetadata.Path, dirMetadata.Name);
            var subSyncMetas = repo.LoadObjectProperties<SyncMetadata>(dirContentRepoId, false);
            foreach (var sub in subSyncMetas)
                {
                sub.SetRuntimePath(WellDefPath.NormalizeRelativePath(dirMetadata.Path + Path.DirectorySeparatorChar + dirMetadata.Name));
                }
            var subDirList = Directory.GetDirectories(dirFullPath);
        
                // Children are handled first with this directory's repository id, so each removed
                // child deletes its own entry from it before the reload below.
                foreach (var subDir in subDirList)
                    {
                    var subMetadata = subSyncMetas.Where(x => string.Equals(x.Name, Path.GetFileName(subDir), StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                    if (subMetadata == null) continue;
                        CleanSubDirectoriesRecursively(subDir, subMetadata, dirContentRepoId);
                    }

                // reload the subSyncMetas
                subSyncMetas = repo.LoadObjectProperties<SyncMetadata>(dirContentRepoId, false);
                // A repository with no entries left after the children are done has its backing
                // file deleted, and a failure there is ignored.
                if (subSyncMetas.Count() == 0)
                    {
                    if (File.Exists(dirContentRepoId))
                        {
                        try
                            {
                            File.Delete(dirContentRepoId);
                            }
                        catch (Exception)
                            {
                            }
                        }
                    }


                // The directory is read from disk again, since trashed files and removed children
                // change what is left; it is removed only when no files or subdirectories remain,
                // so one changed or untracked file keeps it.
                subDirList = Directory.GetDirectories(dirFullPath);
                var files = Directory.GetFiles(dirFullPath);
                if (subDirList.Length == 0 && files.Length == 0)
                    {
                    try
                        {
                        DeleteJustDirectory(dirFullPath);
                        dirMetadata.RemoveFromRepo(dirContentMetadataRepoId, () => { });
                        }
                    catch (Exception e)
                        {
                        _logger.Error(e);
                        }
                    }
            }
        }
    }
