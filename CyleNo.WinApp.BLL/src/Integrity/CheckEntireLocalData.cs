/*
 * Walks the user's sync root folder by folder and compares the entries on disk, minus ignored
 * ones, with the metadata stored for that folder. An unknown entry queues a locally-added task. A
 * known file whose content changed queues a locally-modified task, and so does every known folder.
 * An optional redundancy check skips entries that already have such a task, and an optional
 * reverse check deletes metadata for names no longer on disk. Each folder then recurses
 * depth-first and signals new tasks. ScanMetadata counts folders and files from stored metadata
 * alone, without touching the disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using log4net;

using CyleNo.WinApp.BLL.Extensions;
using CyleNo.WinApp.BLL.Persistent;
using CyleNo.WinApp.BLL.Policy;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;
using CyleNo.WinApp.BLL.Utilities;

namespace CyleNo.WinApp.BLL.Integrity
{
    public class CheckEntireLocalData
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CheckEntireLocalData));

        /// <summary>
        /// The shared object repository table, taken once from the factory in the constructor.
        /// </summary>
        private IObjectPropertiesRepositoryTable _repo;

        /// <summary>
        /// Set by ScanEntireDriver and read by every recursive ScanSingleFolder call; a direct call
        /// to ScanSingleFolder uses whatever value was set last, or false on a fresh instance.
        /// </summary>
        private bool _reverseCheck;

        private readonly UserFileSystemContext _fileSystemContext;

        /// <summary>Initializes a new instance of the <see cref="CheckEntireLocalData"/> class.</summary>
        public CheckEntireLocalData(UserFileSystemContext fileSystemContext)
        {
            _fileSystemContext = fileSystemContext;
            _repo = RepositoryTableFactory.CreateOrGetObjectRepositoryTable();
        }

        /// <summary>Scans the entire driver.</summary>
        /// <param name="worker">The worker. For progress report.</param>
        /// <param name="reverseCheck">if set to <c>true</c> [reverse check].</param>
        /// <param name="checkTaskRedundancy">if set to <c>true</c> [check task redundancy].</param>
        /// <returns>Cancelled or not</returns>
        public bool ScanEntireDriver(BackgroundWorker worker, bool reverseCheck, bool checkTaskRedundancy)
        {
            // This must be stored in the field before scanning, because ScanSingleFolder reads the
            // field and has no parameter for it.
            _reverseCheck = reverseCheck;
            // Starts at the user's sync root and walks every folder below it.
            return ScanSingleFolder(
                _fileSystemContext.UserCylenoRootFolder,
                worker,
                true,
                checkTaskRedundancy
                );
        }

       
        /// <summary>
        /// Incrementally report directory and on-disk file contents
        /// </summary>
        /// <param name="parentFullPath"></param>
        /// <param name="worker"></param>
        /// <param name="recursive"></param>
        /// <param name="checkTaskRedundancy"></param>
        /// <returns>Cancelled or not</returns>
        public bool ScanSingleFolder(string parentFullPath,
            BackgroundWorker worker,
            bool recursive,
            bool checkTaskRedundancy
            )
        {
            // Cancellation is checked only on entering a folder, so a folder already being scanned
            // finishes; the false result then passes up through every recursive caller.
            if (worker != null && worker.CancellationPending)
            {
                return false;
            }

            // Get Commit.property in this metadata folder
            string relativePath = _fileSystemContext.GetRelativePathToUserRoot(parentFullPath);
            // The repo id for this folder holds the metadata of its direct children, which are
            // matched against disk below.
            string metaRepoId = _fileSystemContext.GetMetadataRepoId(relativePath);
            var metadataList = _repo.LoadObjectProperties<SyncMetadata>(metaRepoId, false);
            // Both task lists are loaded once per folder, before any task is queued here, so the
            // redundancy checks see only tasks stored before this folder's scan began.
            var localTaskList = _repo.LoadObjectProperties<ObjectProperties>(
                _fileSystemContext.UserLocalTaskPropertiesFileFullPath, false);
            var remoteTaskList = _repo.LoadObjectProperties<ObjectProperties>(
                _fileSystemContext.UserRemoteTaskPropertiesFileFullPath, false);

            //Get On Disk File Contents
            foreach (var meta in metadataList)
            {
                // Gives every child entry this folder's relative path as its runtime path.
                meta.SetRuntimePath(relativePath);
            }

            // Keeps only entries for which IsMatchIgnoreFilePatterns returns Failure, meaning no
            // ignore pattern matched. The Where is deferred, so the filter runs again on each
            // enumeration: once for Count and once for the loop.
            var allFiles = Directory.GetFiles(parentFullPath).Where(
                                                                    y =>
                                                                    FilterHelper.IsMatchIgnoreFilePatterns(y) ==
                                                                    PatternMatchCategory.Failure
                                                                    );
            var allDirs = Directory.GetDirectories(parentFullPath).Where(
                                                                    y =>
                                                                    FilterHelper.IsMatchIgnoreFilePatterns(y) ==
                                                                    PatternMatchCategory.Failure
                                                                    );
            int counter = 0;
            // The divisor for progress; when the folder is empty the loops do not run, so a total
            // of zero is never divided by.
            int total = allFiles.Count() + allDirs.Count();


            // Collects the names of every kept file and folder for the reverse check;
            // directoryNames, below, keeps full paths for the recursion.
            List<string> fileOrDirNames = new List<string>();
            //For each file
            foreach (string file in allFiles)
            {
                string subFileName = Path.GetFileName(file);
                fileOrDirNames.Add(subFileName);

                // Check N Add Issue 
                //SubFileName为Key查找MetaDataList
               
                var foundMetaData = metadataList.Where(
                                                        x =>
                                                        String.Equals(
                                                                      subFileName,
                                                                      x.Name,
                                                                      StringComparison.CurrentCultureIgnoreCase)
                    ).FirstOrDefault();

                if (foundMetaData == null)
                {
                    bool hasAdded = false;
                    if (checkTaskRedundancy)
                    {
                        // An add is redundant only when a stored local task has the same name, the
                        // same parent relative path, the LocallyAdded state and the file flag.
                        hasAdded = localTaskList.Any(
                                                          m =>
                                                          m.IsEqualToLocalProperties(
                                                                                     subFileName,
                                                                                     relativePath,
                                                                                     ObjectState.LocallyAdded,
                                                                                     false)
                            );
                    }

                    if (!hasAdded)
                    {
                        // ---------------------Unmatched files, create an add event----------------------
                        new ScheduleTask(
                            PropertyFactory.MakeLocallyAddedEventProp(
                                                                   subFileName,
                                                                   relativePath,
                                                                   false))
                            .AddScheduleTask(_fileSystemContext); // Add Task                       
                    }
                }
                else
                {
                    //---------Found corresponding MetaData----------------
                    bool hasModified = false;
                    if (checkTaskRedundancy)
                    {
                        hasModified = localTaskList.Any(
                                                             m =>
                                                             m.IsEqualToLocalProperties(
                                                                                        subFileName,
                                                                                        relativePath,
                                                                                        ObjectState.LocallyModified,
                                                                                        false)
                            );
                    }

                    // The timestamp and hash are computed only when no pending modify task already
                    // covers this file, so the file is read only in that case.
                    if (!hasModified)
                    {
                        //Determine whether the specific file locally modified.
                        DateTime ts = ContentHash.RetrieveFileTimeStamp(file);
                        string md5 = ContentHash.GenerateFileContentHash(file);

                        // An unchanged timestamp skips the hash comparison, so only a file whose
                        // time and hash both differ from the metadata is queued as modified.
                        if (foundMetaData.FileContentChanged(ts, md5))
                        {
                            new ScheduleTask(
                                PropertyFactory.MakeLocallyModifiedItemProp(
                                                                         subFileName,
                                                                         relativePath,
                                                                         false))
                                .AddScheduleTask(_fileSystemContext); 

                        }
                    }
                }

                if (worker != null)
                {
                    // The counter is read before it is incremented, so four entries report 0, 25,
                    // 50 and 75; 100 is never reported, and each subfolder starts again from 0.
                    int progressPercentage = counter++ * 100 / total;
                    worker.ReportProgress(progressPercentage);
                }
            }

            //For each directory
            List<string> directoryNames = new List<string>();
            foreach (string dir in allDirs)
            {
                string subDirName = Path.GetFileName(dir);
                fileOrDirNames.Add(subDirName);
                // Keeps the full path, not the name, because the recursion below needs it.
                directoryNames.Add(dir);

                // Check N Add Issue 
                var foundMetaData = metadataList.Where(
                                                       x =>
                                                       String.Equals(
                                                                     subDirName,
                                                                     x.Name,
                                                                     StringComparison.CurrentCultureIgnoreCase)
                    ).FirstOrDefault();

                if (foundMetaData == null)
                {
                    bool hasAdded = false;
                    if (checkTaskRedundancy)
                    {
                        hasAdded = localTaskList.Any(
                                                          m =>
                                                          m.IsEqualToLocalProperties(
                                                                                     subDirName,
                                                                                     relativePath,
                                                                                     ObjectState.LocallyAdded,
                                                                                     true)
                            );
                    }

                    if (!hasAdded)
                    {
                        // -------------Unmatched files and Directory, create an add Event -------------
                        new ScheduleTask(
                            PropertyFactory.MakeLocallyAddedEventProp(
                                                                   subDirName,
                                                                   relativePath,
                                                                   true))
                            .AddScheduleTask(_fileSystemContext); // Add Task
                    }
                }
                else
                {
                    //---------Found corresponding MetaData----------------
                    bool hasModified = false;
                    if (checkTaskRedundancy)
                    {
                        hasModified = localTaskList.Any(
                                                             m =>
                                                             m.IsEqualToLocalProperties(
                                                                                        subDirName,
                                                                                        relativePath,
                                                                                        ObjectState.LocallyModified,
                                                                                        true)
                            );
                    }

                    // A known folder gets a LocallyModified task with no change test, so every
                    // scan queues one for each known folder unless the redundancy check finds one
                    // pending.
                    if (!hasModified)
                    {
                        new ScheduleTask(
                                         PropertyFactory.MakeLocallyModifiedItemProp(
                                                                                     subDirName,
                                                                                     relativePath,
                                                                                     true))
                            .AddScheduleTask(_fileSystemContext);
                    }
                }

                if (worker != null)
                {
                    int progressPercentage = counter++ * 100 / total;
                    worker.ReportProgress(progressPercentage);
                }
            }

            // Reverse check: a metadata entry whose name was not seen on disk, in any letter case
            // as in the passes above, is removed from this folder's repo.
            if (_reverseCheck)
            {
                //Check whether metadata name matches or not
                //And determine whether the metadata need delete or not
                foreach (SyncMetadata metadata in metadataList)
                {
                    // Uses the same case-insensitive comparison as the matching above, so an entry
                    // renamed only in case on disk is kept.
                    if (!fileOrDirNames.Contains(metadata.Name, StringComparer.CurrentCultureIgnoreCase))
                    {
                        // The empty action meets RemoveFromRepo's need for a non-null pre-action.
                        metadata.RemoveFromRepo(metaRepoId, () => { });
                    }
                }
            }

            // Subfolders are scanned only after this folder's own checks, depth-first; the first
            // cancelled subtree returns false, and later sibling folders are not scanned.
            if (recursive)
            {
                foreach (string recurDir in directoryNames)
                {
                    if (!ScanSingleFolder(recurDir, worker, recursive, checkTaskRedundancy))
                    {
                        return false;
                    }
                }
            }

            // Wakes the loader for the tasks queued above, as the watcher's handlers do.
            _fileSystemContext.ProductNewTaskMessage();
            return true;
        }        

        /// <summary>
        /// Adds, rather than resets, to the caller's counters. A folder whose repo lists 2 folders
        /// and 3 files adds 2 and 3 and then descends into each of the 2 folders. Only metadata is
        /// read, so the result reflects what was last synced, not the disk.
        /// </summary>
        public void ScanMetadata(SyncMetadata dirMetadata, ref int folderCounter, ref int fileCounter)
        {
            string metaRepoId = _fileSystemContext.GetSelfMetadataRepoId(dirMetadata.Path, dirMetadata.Name);
            var metadataList = _repo.LoadObjectProperties<SyncMetadata>(metaRepoId, false);

            //Get Sub Dir
            var subDirsMetadata = metadataList.Where(x => x.IsFolder);
            var subDirsCount = subDirsMetadata.Count();
            folderCounter += subDirsCount;
            fileCounter += metadataList.Count() - subDirsCount;
            
            foreach (SyncMetadata subMetaData in subDirsMetadata)
            {
                ScanMetadata(subMetaData, ref folderCounter, ref fileCounter);
            }
        }
    }
}
