/*
 * Processes sync tasks one at a time. Each local or remote change to a file or folder becomes
 * server API calls or local file operations, and the code then decides whether the task is
 * dropped, retried or replaced by follow-up tasks. StartWorkLoop drains an in-memory queue and
 * passes each task through DoWork to HandleEvents, which picks a single-path or two-path handler
 * by whether the task is a rename and whether it concerns a folder. Each handler takes a path lock
 * and gathers disk existence, content hash, time stamps and stored metadata into an
 * ActionInputParams. It then dispatches on the task state to a private Action method, whose
 * ActionOutputParams carries a TaskProcessingNextStep that the handler turns into an activity
 * status. HandleEvents' finally block moves the task to the pending store, deletes it, or queues a
 * replacement add. The resolve helpers compare local items with server listings and may rename
 * local files or queue new tasks, so one task often spawns others.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using CyleNo.Connector.Model;
using CyleNo.SDK;
using CyleNo.WinApp.BLL.Events;
using CyleNo.WinApp.BLL.Extensions;
using CyleNo.WinApp.BLL.Integrity;
using CyleNo.WinApp.BLL.Notification;
using CyleNo.WinApp.BLL.Persistent;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;
using CyleNo.WinApp.BLL.Utilities;

namespace CyleNo.WinApp.BLL.Operations
{
    /// <summary>
    /// Abstract base for task consumers. Derived classes must implement PostCtor and may override
    /// DoWork and IsIdle. All resolution logic lives here and runs on whichever thread calls
    /// StartWorkLoop.
    /// </summary>
    public abstract class ScheduleTaskConsumer
    {
        /// <summary>
        /// Format for the debug lines that name the resolution rule that fired. Each Action method
        /// logs one rule tag before it returns or calls the server, so a debug log traces the path
        /// a task took through the checks.
        /// </summary>
        private const string ApplyRulePattern = "Applying rule: {0}";
        /// <summary>
        /// Numbered from TaskAssignment = 0 up to DelayScheduling = 4 in the order listed; the
        /// protected _priority field holds one of these values.
        /// </summary>
        public enum TaskSchedulerPriority
        {
            TaskAssignment = 0,
            NonFileDataTransmission,
            Downloader,
            Uploader,
            DelayScheduling
        }

        /// <summary>
        /// Result of the resolve helpers. Success means the helper has nothing more to try, which
        /// covers an exact match, no unique server match, a logic error, or follow-up tasks it
        /// queued. Failure comes from API exceptions, retryable download errors or a failed local
        /// rename. Callers map the two values differently: the NameAlreadyInUse handling and local
        /// deletion retry on Failure, while the remote-add paths purge on Failure and reschedule on
        /// Success.
        /// </summary>
        public enum ResolveStatus
        {
            Failure = 0,
            Success = 1

        };
        /// <summary>
        /// Never assigned in this class, so a derived class must set it before any task is handled.
        /// The catch in HandleEvents and RenameLocalFile call it directly rather than through
        /// ZeroPenaltyLogger.
        /// </summary>
        protected ILog _logger;
        /// <summary>
        /// Per-session state used by every method: the command layer for server operations, the API
        /// client, the file-system context with its metadata repositories and task stores, the sync
        /// metrics, and the activity service.
        /// </summary>
        protected readonly UserSessionContext _sessionContext;
        #region local resolution (including downloader) part
        /// <summary>
        /// Returned by the handlers and acted on in HandleEvents' finally block. PurgeTask deletes
        /// the stored task and ScheduleAgain moves it from the working store to the pending store.
        /// RescueLocalRenameAsAdd and CreateLocalAdd queue a locally-added task and then purge.
        /// NeedUserIntervention and NeverToBeReached leave both stores untouched.
        /// </summary>
        public enum TaskProcessingNextStep
        {
            /// <summary>
            /// Initial value of every handler's result. It survives only when no branch assigns
            /// ret, and in that case HandleEvents neither deletes nor requeues the task.
            /// </summary>
            NeverToBeReached = 0,
            NeedUserIntervention,
            PurgeTask, // we'd like to see this one on occassion
            ScheduleAgain, // the file system rule says you want to do it again
            RescueLocalRenameAsAdd,
            CreateLocalAdd
        }

        protected TaskSchedulerPriority _priority;
        /// <summary>
        /// 1073741824 is 1024 × 1024 × 1024 bytes, the 1G in the trailing note.
        /// </summary>
        protected const long DownloaderUpperBound = 1073741824; //1G
        /// <summary>
        /// In-memory queue of tasks waiting to be handled. It is created in the constructor before
        /// PostCtor runs, filled by Enqueue and drained by StartWorkLoop.
        /// </summary>
        protected ScheduleTaskQueue scheduleTaskQueue;

        /// <summary>
        /// Uploads a file that appeared locally. It purges when the file is gone or its parent has
        /// no metadata, because the parent's GlobalHash is what places the item on the server. If
        /// the file already has metadata, the stored record is re-checked and the task is
        /// rescheduled. Otherwise the server entry is created and the CommandResponse is mapped to
        /// a next step. NameAlreadyInUse is left unresolved for HandleTaskOnSingleFile to settle
        /// through ServerResolveTargetInPlace4File.
        /// </summary>
        private ActionOutputParams ActionOnFileCreatedOnThisMachine(ActionInputParams input)
        {
            var result = new ActionOutputParams();

            // Copying the hashes first means the activity entry carries them even on the
            // early-return paths below.
            input.ActivityLog.GlobalHash = input.TaskProp.GlobalHash;
            input.ActivityLog.GlobalPHash = input.TaskProp.GlobalPHash;

            #region directory resolution
            //++ pre-condition :: target file not exist
            if (!input.IsTargetExist)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-target"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            //++ pre-condition :: parent metadata not found
            if (input.ParentMetadata == null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-parent-metadata"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            // An existing record means the item was synced before, so the stored record is checked
            // against the server instead of creating the item again. That check may itself queue a
            // remote or locally-modified task. Either outcome reschedules this task so that a
            // later run sees the updated state.
            if (input.TargetMetadata != null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-metadata-in-place"));
                if (LocalResolveMetadataInPlace4File(input.TargetFullPath, input.TargetMD5, input.TargetTimeStamp, input.TargetMetadata, input.MetadataRepoId) == ResolveStatus.Success)
                {
                    result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                }
                else
                {
                    result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                }
                return result;
            }
            #endregion

            #region directory resolution
            ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-make-file-api"));

            var f = new FileInfo(input.TargetFullPath);
            // The server entry is always created empty. A zero-byte file sends its MD5 and time
            // stamp; a file with content sends an empty MD5 and a DateTime of 0 ticks. For
            // example, a 0-byte file is finished by this call alone, while a 5000-byte file gets
            // an empty entry here and its bytes are sent by the locally-modified task queued below
            // on success.
            var response = _sessionContext.Command.SyncMkEmptyFileOpToServer(
                input.TaskProp as LocalTaskProperty,
                input.ParentMetadata.GlobalHash,
                input.TargetFullPath,
                f.Length > 0 ? string.Empty : input.TargetMD5,
                f.Length > 0 ? new DateTime(0) : input.TargetTimeStamp);

            // Copied again after the call so the enqueued activity carries whatever hashes
            // TaskProp holds once the server operation has returned. The entry is enqueued
            // whatever the response was.
            input.ActivityLog.GlobalHash = input.TaskProp.GlobalHash;
            input.ActivityLog.GlobalPHash = input.TaskProp.GlobalPHash;
            _sessionContext.InstanceContext.SyncActivityService.Enqueue(input.ActivityLog);

            // Only Success leads to a follow-up task. WillNeverGoThrough drops the task without an
            // error code, InvokeApiFailure retries it as a communication error, and any other
            // response drops it as Unknown.
            if (response == CommandResponse.Success)
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);

                //not folder
                _sessionContext.SyncMetric.UpdateMetadataCounterBy(true, 1);
                ReportSuccess(input.ActivityLog);

                // A non-empty file needs another run to push its content.
                if (f.Length > 0)
                {
                    // The follow-up is built from this task's name, path and folder flag rather
                    // than from a fresh scan, and PropertyFactory decides its state.
                    var prop = PropertyFactory.MakeLocallyModifiedItemProp(input.TaskProp.Name, input.TaskProp.Path, input.TaskProp.IsFolder);

                    if (prop.State == ObjectState.LocallyFreedup)
                    {
                        // This should never happen, logically.
                        // Just a safeguard.
                        result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                        return result;
                    }

                    // The current task still purges, so the content upload runs later as its own
                    // locally-modified task registered through the file-system context.
                    var task = new ScheduleTask(prop);
                    task.AddScheduleTask(_sessionContext.FileSystemContext);
                }
            }
            else if (response == CommandResponse.WillNeverGoThrough)
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
            }
            else if (response == CommandResponse.InvokeApiFailure)
            {
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.ServerCommunication);
            }
            else if (response == CommandResponse.NameAlreadyInUse)
            {
                // Leaves the output unresolved with NameAlreadyInUse. The caller then compares the
                // local file with the same-named server file and either records metadata or moves
                // the local copy to a my- name.
                result.RequireAPIErrorHandling(ScheduleTask.ErrorCode.NameAlreadyInUse);
            }
            else
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask, ScheduleTask.ErrorCode.Unknown);
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Folder counterpart of the file-create action, with the same preconditions and response
        /// mapping. The folder is created on the server with its time stamp only, and a success
        /// also records the path in ContentChangingFolders.
        /// </summary>
        private ActionOutputParams ActionOnDirCreatedOnThisMachine(ActionInputParams input)
        {
            var result = new ActionOutputParams();
            input.ActivityLog.GlobalHash = input.TaskProp.GlobalHash;
            input.ActivityLog.GlobalPHash = input.TaskProp.GlobalPHash;

            #region directory resolution
            //++ pre-condition :: target file not exist
            if (!input.IsTargetExist)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-target"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            //++ pre-condition :: parent metadata not found
            if (input.ParentMetadata == null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-parent-metadata"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            if (input.TargetMetadata != null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-metadata-in-place"));
                // For a folder, the in-place check only asks the server whether the item still
                // exists or was deleted; there is no content to compare.
                if (LocalResolveMetadataInPlace4Directory(input.TargetFullPath, input.TargetMetadata, input.MetadataRepoId) == ResolveStatus.Success)
                {
                    result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                }
                else
                {
                    result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                }
                return result;
            }
            #endregion

            #region directory resolution
            ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-make-dir-api"));
            // No content hash is sent: the parent's GlobalHash, the path and the folder's time
            // stamp are the only local state passed.
            var response = _sessionContext.Command.SyncMkdirOpToServer(
                input.TaskProp as LocalTaskProperty, input.ParentMetadata.GlobalHash,
                input.TargetFullPath, input.TargetTimeStamp);

            input.ActivityLog.GlobalHash = input.TaskProp.GlobalHash;
            input.ActivityLog.GlobalPHash = input.TaskProp.GlobalPHash;
            _sessionContext.InstanceContext.SyncActivityService.Enqueue(input.ActivityLog);

            if (response == CommandResponse.Success)
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                //is folder
                _sessionContext.SyncMetric.UpdateMetadataCounterBy(false, 1);
                ReportSuccess(input.ActivityLog);

                // Children of the new folder are not uploaded by this method; only the folder path
                // is added to ContentChangingFolders for whatever reads that collection.
                _sessionContext.InstanceContext.ContentChangingFolders.Add(input.TargetFullPath);
            }
            else if (response == CommandResponse.WillNeverGoThrough)
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
            }
            else if (response == CommandResponse.InvokeApiFailure)
            {
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.ServerCommunication);
            }
            else if (response == CommandResponse.NameAlreadyInUse)
            {
                result.RequireAPIErrorHandling(ScheduleTask.ErrorCode.NameAlreadyInUse);
            }
            else
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask, ScheduleTask.ErrorCode.Unknown);
            }
            #endregion
            return result;
        }

        /// <summary>
        /// Pushes new content of an already-synced file. The file must exist on disk and have a
        /// metadata record, and the record decides whether the content really differs. The upload
        /// then replaces the server content under the existing item identified by that record and
        /// repo id.
        /// </summary>
        private ActionOutputParams ActionOnFileContentChangeOnThisMachine(ActionInputParams input)
        {
            var result = new ActionOutputParams();
            input.ActivityLog.GlobalHash = input.TaskProp.GlobalHash;
            input.ActivityLog.GlobalPHash = input.TaskProp.GlobalPHash;

            #region directory resolution
            //++ pre-condition :: target file not exist
            if (!input.IsTargetExist)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-target"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            //++ pre-condition :: invalid metadata
            if (input.TargetMetadata == null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-metadata"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                // A modified file without metadata has never been synced, so the edit becomes a
                // locally-added task and this task is dropped; the add path then creates the
                // server item.
                new ScheduleTask(PropertyFactory.MakeLocallyAddedEventProp(input.TaskProp.Name, input.TaskProp.Path, input.TaskProp.IsFolder)).AddScheduleTask(_sessionContext.FileSystemContext);
                return result;
            }

            //++ pre-condition :: invalid file content changes
            if (!input.TargetMetadata.FileContentChanged(input.TargetTimeStamp, input.TargetMD5))
            {
                // FileContentChanged compares the record with the time stamp and MD5 just read
                // from disk. When it reports no change, the event has nothing to upload and is
                // dropped.
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-file-content-unchanged"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            #endregion

            #region directory resolution
            ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-edit-file-api"));

            var fileinfo = new FileInfo(input.TargetFullPath);

            // Unlike the create actions, the activity entry is enqueued before the upload starts
            // rather than after the response.
            _sessionContext.InstanceContext.SyncActivityService.Enqueue(input.ActivityLog);
            var response = _sessionContext.Command.SyncNewFileContentToServer(
                input.TaskProp as LocalTaskProperty, input.TargetMetadata, input.MetadataRepoId, input.TargetFullPath, fileinfo,
                input.TargetMD5, input.TargetTimeStamp);

            if (response == CommandResponse.Success)
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                // The size recorded on success comes from the FileInfo of the local file that was
                // uploaded.
                ReportSuccess(input.ActivityLog, null, fileinfo.Length);
            }
            else if (response == CommandResponse.WillNeverGoThrough)
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
            }
            else if (response == CommandResponse.InvokeApiFailure)
            {
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.ServerCommunication);
            }
            else if (response == CommandResponse.MayGoThrough)
            {
                // MayGoThrough leaves the outcome uncertain, so the task retries as LogicError
                // instead of being dropped. There is no NameAlreadyInUse branch here, so that
                // response falls to the Unknown purge below.
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.LogicError);
            }
            else
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask, ScheduleTask.ErrorCode.Unknown);
            }
            #endregion
            return result;
        }

        /// <summary>
        /// A folder has no content of its own to upload. After checking that the folder exists and
        /// has metadata, this action only records the path in ContentChangingFolders and purges. It
        /// makes no server call and enqueues no activity entry.
        /// </summary>
        private ActionOutputParams ActionOnDirContentChangeOnThisMachine(ActionInputParams input)
        {
            var result = new ActionOutputParams();
            input.ActivityLog.GlobalHash = input.TaskProp.GlobalHash;
            input.ActivityLog.GlobalPHash = input.TaskProp.GlobalPHash;

            #region directory resolution
            //++ pre-condition :: target file not exist
            if (!input.IsTargetExist)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-target"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            //++ pre-condition :: invalid metadata
            if (input.TargetMetadata == null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-metadata"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }
            #endregion

            #region directory resolution
            ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-edit-dir-api"));

            result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
            _sessionContext.InstanceContext.ContentChangingFolders.Add(input.TargetFullPath);

            #endregion
            return result;
        }

        /// <summary>
        /// Handles a file renamed inside one folder. The ordered checks decide whether the new name
        /// is treated as a known item, a plain add, or a copy of an unchanged original. Only when
        /// none of these applies is the server rename issued, with the original's metadata naming
        /// the server item to rename.
        /// </summary>
        private ActionOutputParams ActionOnFileRenamedOnThisMachine(ActionInputParams input)
        {
            var result = new ActionOutputParams();
            input.ActivityLog.GlobalHash = input.TaskProp.GlobalHash;
            input.ActivityLog.GlobalPHash = input.TaskProp.GlobalPHash;

            #region directory+file resolution
            // very important caveat in using file rename API:
            // both target resources, one on each end, must
            // share the same parent directory

            //++ pre-condition :: target file not exist
            if (!input.IsTargetExist)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-target"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            //++ pre-condition :: parent metadata not found
            if (input.ParentMetadata == null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-parent-metadata"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            // A record already under the new name means the name is tracked, so the item is
            // re-checked in place instead of renamed; the original is not looked at on this path.
            if (input.TargetMetadata != null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-metadata-in-place"));
                if (LocalResolveMetadataInPlace4File(input.TargetFullPath, input.TargetMD5, input.TargetTimeStamp, input.TargetMetadata, input.MetadataRepoId) == ResolveStatus.Success)
                {
                    result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                }
                else
                {
                    result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                }
                return result;
            }

            //++ pre-condition :: target invalid
            if (input.OriginalMetadata == null)
            {
                // Without a record for the old name there is no server item to rename, so the new
                // name is uploaded as a new file.
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-old-metadata"));
                new ScheduleTask(PropertyFactory.MakeLocallyAddedEventProp(input.TaskProp.Name, input.TaskProp.Path, input.TaskProp.IsFolder)).AddScheduleTask(_sessionContext.FileSystemContext);
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            //++ pre-condition :: source still exists with its metadata
            if (input.IsOrignalExist && input.OriginalMetadata != null)
            {
                // If the old file is still on disk and unchanged since the last sync, the event is
                // a copy rather than a move: the new name is queued as an add and the original
                // keeps its server item. An original that still exists but has changed falls
                // through to the rename below. After a successful rename, the file still at the
                // old path is queued as an add.
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-old-target-in-place"));

                if (!input.OriginalMetadata.FileContentChanged(input.OriginalTimeStamp, input.OriginalMD5))
                {
                    new ScheduleTask(PropertyFactory.MakeLocallyAddedEventProp(input.TaskProp.Name, input.TaskProp.Path, input.TaskProp.IsFolder)).AddScheduleTask(_sessionContext.FileSystemContext);

                    result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                    return result;
                }
            }
            #endregion

            #region directory+file resolution
            ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-rename-api"));

            RemoteTaskProperty remoteProp;
            // OriginalMetadata identifies the server item and TargetFullPath supplies the new
            // name; remoteProp is read only when the response is Success.
            var response = _sessionContext.Command.SyncFileRenameOpToServer(
                input.TaskProp as LocalTaskProperty, input.OriginalMetadata, input.MetadataRepoId,
                input.TargetFullPath, out remoteProp);

            if (response == CommandResponse.Success)
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                // The size comes from the old record, since the content was not re-read. The
                // activity entry's GlobalHash is then replaced with the hash from the server
                // before the entry is enqueued, so the log points at the renamed server item.
                ReportSuccess(input.ActivityLog, null, input.OriginalMetadata.Size);

                input.ActivityLog.GlobalHash = remoteProp.GlobalHash;
                _sessionContext.InstanceContext.SyncActivityService.Enqueue(input.ActivityLog);

                // The server item now carries the new name, so a file still present at the old
                // path needs a server item of its own and is queued as an add. WillNeverGoThrough
                // queues the same add while dropping the rename.
                if (input.IsOrignalExist)
                {
                    new ScheduleTask(PropertyFactory.MakeLocallyAddedEventProp(input.OriginalMetadata.Name, input.OriginalMetadata.Path, input.OriginalMetadata.IsFolder)).AddScheduleTask(_sessionContext.FileSystemContext);
                }
            }
            else if (response == CommandResponse.WillNeverGoThrough)
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                if (input.IsOrignalExist)
                {
                    new ScheduleTask(PropertyFactory.MakeLocallyAddedEventProp(input.OriginalMetadata.Name, input.OriginalMetadata.Path, input.OriginalMetadata.IsFolder)).AddScheduleTask(_sessionContext.FileSystemContext);
                }
            }
            else if (response == CommandResponse.InvokeApiFailure)
            {
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.ServerCommunication);
            }
            else if (response == CommandResponse.MayGoThrough)
            {
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.LogicError);
            }
            else
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask, ScheduleTask.ErrorCode.Unknown);
            }
            #endregion
            return result;
        }

        /// <summary>
        /// Folder counterpart of the file rename. It keeps the same order of preconditions, with
        /// DirectoryChanged in place of the content comparison, and records the new path in
        /// ContentChangingFolders on both Success and WillNeverGoThrough.
        /// </summary>
        private ActionOutputParams ActionOnDirRenamedOnThisMachine(ActionInputParams input)
        {
            var result = new ActionOutputParams();
            input.ActivityLog.GlobalHash = input.TaskProp.GlobalHash;
            input.ActivityLog.GlobalPHash = input.TaskProp.GlobalPHash;

            #region directory+file resolution
            // very important caveat in using file rename API:
            // both target resources, one on each end, must
            // share the same parent directory


            //++ pre-condition :: target dir not exist
            if (!input.IsTargetExist)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-target"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            //++ pre-condition :: parent metadata not found
            if (input.ParentMetadata == null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-parent-metadata"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            if (input.TargetMetadata != null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-metadata-in-place"));
                if (LocalResolveMetadataInPlace4Directory(input.TargetFullPath, input.TargetMetadata,
                    input.MetadataRepoId) == ResolveStatus.Success)
                {
                    result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                }
                else
                {
                    result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                }
                return result;
            }

            //++ pre-condition :: target invalid
            if (input.OriginalMetadata == null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-old-metadata"));
                new ScheduleTask(PropertyFactory.MakeLocallyAddedEventProp(input.TaskProp.Name, input.TaskProp.Path, input.TaskProp.IsFolder)).AddScheduleTask(_sessionContext.FileSystemContext);
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            //++ pre-condition :: source still exists with its metadata
            if (input.IsOrignalExist && input.OriginalMetadata != null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-old-target-in-place"));

                // Just a simple dir changed checking
                if (!input.OriginalMetadata.DirectoryChanged(input.OriginalFullPath))
                {
                    // An unchanged old folder means the new one is a copy, so the new folder is
                    // added as new and the task ends without renaming anything on the server.
                    new ScheduleTask(PropertyFactory.MakeLocallyAddedEventProp(input.TaskProp.Name, input.TaskProp.Path, input.TaskProp.IsFolder)).AddScheduleTask(_sessionContext.FileSystemContext);
                    result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                    return result;
                }
            }
            #endregion

            #region directory+file resolution
            ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-rename-dir-api"));

            RemoteTaskProperty remoteProp;
            // Both the old and the new full paths go to the server call, whereas the file rename
            // passes only the new one.
            var response = _sessionContext.Command.SyncDirRenameOpToServer(
                input.TaskProp as LocalTaskProperty, input.OriginalMetadata,
                input.MetadataRepoId, input.OriginalFullPath, input.TargetFullPath, out remoteProp);

            if (response == CommandResponse.Success)
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                ReportSuccess(input.ActivityLog);

                input.ActivityLog.GlobalHash = remoteProp.GlobalHash;
                _sessionContext.InstanceContext.SyncActivityService.Enqueue(input.ActivityLog);

                // On success the renamed folder's path goes into ContentChangingFolders; the
                // WillNeverGoThrough branch below records it as well.
                _sessionContext.InstanceContext.ContentChangingFolders.Add(input.TargetFullPath);

                if (input.IsOrignalExist)
                {
                    new ScheduleTask(PropertyFactory.MakeLocallyAddedEventProp(input.OriginalMetadata.Name, input.OriginalMetadata.Path, input.OriginalMetadata.IsFolder)).AddScheduleTask(_sessionContext.FileSystemContext);
                }
            }
            else if (response == CommandResponse.WillNeverGoThrough)
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                _sessionContext.InstanceContext.ContentChangingFolders.Add(input.TargetFullPath);
                if (input.IsOrignalExist)
                {
                    new ScheduleTask(PropertyFactory.MakeLocallyAddedEventProp(input.OriginalMetadata.Name, input.OriginalMetadata.Path, input.OriginalMetadata.IsFolder)).AddScheduleTask(_sessionContext.FileSystemContext);
                }
            }
            else if (response == CommandResponse.InvokeApiFailure)
            {
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.ServerCommunication);
            }
            else if (response == CommandResponse.MayGoThrough)
            {
                //we cannot rename, so the specified task should not proceed
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.LogicError);
            }
            else
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask, ScheduleTask.ErrorCode.Unknown);
            }
            #endregion
            return result;
        }

        /// <summary>
        /// Marks the activity as failed once: if the Failure flag is already set, it returns
        /// without touching the time. Otherwise it stamps the given time (or now), ORs Failure into
        /// the existing flags, and writes the entry back through the activity service.
        /// </summary>
        private void ReportFailure(SyncActivity activity, DateTime? lastModifiedOn = null)
        {
            if ((activity.LastSyncActivity & SyncActivityEnum.Failure) == SyncActivityEnum.Failure)
            {
                return;
            }
            activity.LastModifiedOn = lastModifiedOn ?? DateTime.Now;
            activity.LastSyncActivity |= SyncActivityEnum.Failure;
            _sessionContext.InstanceContext.SyncActivityService.Update(activity);
        }

        /// <summary>
        /// Ok and Resolved exclude each other here: whichever was set first blocks the other. For
        /// example, an action that called ReportSuccess keeps Ok when its handler later calls
        /// ReportResolved. A given size is stored before the flag is set; a deleted 4096-byte file
        /// records 4096.
        /// </summary>
        private void ReportSuccess(SyncActivity activity, DateTime? lastModifiedOn = null, long? size = null)
        {
            if ((activity.LastSyncActivity & SyncActivityEnum.Ok) == SyncActivityEnum.Ok)
            {
                return;
            }
            if ((activity.LastSyncActivity & SyncActivityEnum.Resolved) == SyncActivityEnum.Resolved)
            {
                return;
            }
            activity.LastModifiedOn = lastModifiedOn ?? DateTime.Now;
            if (size != null)
            {
                activity.SetSize((long)size);
            }
            activity.LastSyncActivity |= SyncActivityEnum.Ok;
            _sessionContext.InstanceContext.SyncActivityService.Update(activity);
        }

        /// <summary>
        /// Mirror of ReportSuccess, used by the handlers for final outcomes that were not reported
        /// as a transfer. It is skipped when the action already reported Ok, and skipped again if
        /// Resolved is already set.
        /// </summary>
        private void ReportResolved(SyncActivity activity, DateTime? lastModifiedOn = null)
        {
            if ((activity.LastSyncActivity & SyncActivityEnum.Resolved) == SyncActivityEnum.Resolved)
            {
                return;
            }
            if ((activity.LastSyncActivity & SyncActivityEnum.Ok) == SyncActivityEnum.Ok)
            {
                return;
            }
            activity.LastModifiedOn = lastModifiedOn ?? DateTime.Now;
            activity.LastSyncActivity |= SyncActivityEnum.Resolved;
            _sessionContext.InstanceContext.SyncActivityService.Update(activity);
        }

        /// <summary>
        /// Entry point for a non-rename task on a file. It returns early with ResourceRestricted
        /// when another process holds the file. Otherwise it takes the path lock, collects
        /// existence, hash, time stamp and metadata, and dispatches on task.State. The action's
        /// result sets task.LastError and the return value, and an unresolved NameAlreadyInUse
        /// result is settled here by comparing the local file with the server copy.
        /// </summary>
        public TaskProcessingNextStep HandleTaskOnSingleFile(ScheduleTask task)
        {
            var taskProp = task.Properties;
            var fullPath = taskProp.Path;

            var wellDefPath = new WellDefPath(_sessionContext.FileSystemContext);
            // The full path is built from the user root, the task's relative path and its name;
            // the lock key and every check below use this path.
            fullPath = wellDefPath.GetFullPath(_sessionContext.FileSystemContext.UserFileSystemLocation, taskProp.Path, taskProp.Name);

            // If the target file is being written by other processe, don't manipulate it temporaryly.
            if (Helper.IsFileLocked(fullPath))
            {
                // This check runs before the lock is taken, so a busy file is retried without
                // reading any metadata or hashing anything.
                task.LastError = ScheduleTask.ErrorCode.ResourceRestricted;
                return TaskProcessingNextStep.ScheduleAgain;
            }

            TaskProcessingNextStep ret = TaskProcessingNextStep.NeverToBeReached;
            // Everything that reads or changes the file runs inside the callback given to
            // RunWithLock, keyed by the full path and the length of the user root path. ret is
            // assigned only inside that callback.
            LockLatticeFactory.Instance.RunWithLock(fullPath, _sessionContext.FileSystemContext.UserFileSystemLocation.Length, () =>
            {
                var exist = File.Exists(fullPath);
                var parentExist = Directory.Exists(Path.GetDirectoryName(fullPath));
                SyncMetadata targetMetadata = null;

                // The parent record is found by walking from the root metadata along the relative
                // path. Only when it exists are the folder's repo id derived and the target looked
                // up by name, so a missing parent leaves both the target record and the repo id
                // empty.
                var parentMetadata = _sessionContext.FileSystemContext.LookupMetadataByRelativePath(_sessionContext.LifeTimeContext.RootMetadata, taskProp.Path);
                var metadataRepoId = string.Empty;
                if (parentMetadata != null)
                {
                    metadataRepoId = _sessionContext.FileSystemContext.GetMetadataRepoId(parentMetadata.PathAndName);
                    targetMetadata = _sessionContext.FileSystemContext.LookupMetadataByName(metadataRepoId, taskProp.Name);
                }

                var input = new ActionInputParams
                {
                    IsTargetExist = exist,
                    IsParentExist = parentExist,
                    TargetFullPath = fullPath,
                    TargetMetadata = targetMetadata,
                    ParentMetadata = parentMetadata,
                    TaskProp = taskProp,
                    MetadataRepoId = metadataRepoId
                };

                if (input.IsTargetExist)
                {
                    // Hash and time stamp are read only for an existing file. For a missing file
                    // they stay null and the default DateTime, and the actions read them only
                    // after checking IsTargetExist.
                    input.TargetMD5 = ContentHash.GenerateFileContentHash(input.TargetFullPath);
                    input.TargetTimeStamp = ContentHash.RetrieveFileTimeStamp(input.TargetFullPath);
                }

                var isFolder = input.TaskProp.IsFolder;

                // A deleted item can no longer be inspected on disk, so for local deletions the
                // folder flag is taken from the stored record when there is one.
                if (task.State == ObjectState.LocallyDeleted && targetMetadata != null)//We are processing a local deletion.
                {
                    isFolder = targetMetadata.IsFolder;
                }

                // Tasks whose state compares below RemotelyAdded are keyed in the activity log by
                // the hash code of the full path, and the rest by the server's GlobalId. The task
                // state, cast to SyncActivityEnum, becomes the entry's starting status.
                input.ActivityLog = new SyncActivity(task.State < ObjectState.RemotelyAdded ? input.TargetFullPath.GetHashCode().ToString() :
                    input.TaskProp.GlobalId.ToString(), input.TaskProp.Name, input.TargetFullPath, isFolder,
                    input.TaskProp.Size, (SyncActivityEnum)input.TaskProp.State,
                    true, input.TaskProp.IsSharedViaSharelink);

                // Default result used when no branch below matches, for example a LocallyFreedup
                // task routed here by HandleEvents. It counts as resolved with PurgeTask, so the
                // task is deleted and the activity is marked Resolved.
                ActionOutputParams op = new ActionOutputParams
                {
                    HasBeenResolved = true,
                    ProcessingResult = TaskProcessingNextStep.PurgeTask
                };

                if (task.State == ObjectState.LocallyAdded)
                {
                    op = ActionOnFileCreatedOnThisMachine(input);
                }
                else if (task.State == ObjectState.LocallyDeleted)
                {
                    op = ActionOnFileOrDirDeletedOnThisMachine(input);
                }
                else if (task.State == ObjectState.LocallyModified)
                {
                    op = ActionOnFileContentChangeOnThisMachine(input);
                }
                else if (task.State == ObjectState.RemotelyAdded)
                {
                    op = ActionOnFileCreatedOrUpdatedOnServer(input, task.Attempts);
                }
                else if (task.State == ObjectState.RemotelyDeleted)
                {
                    op = ActionOnFileDeletedOnServer(input);
                }

                if (op.HasBeenResolved)
                {
                    // A resolved result is final: its error code becomes task.LastError, a
                    // ScheduleAgain result marks the activity failed, and every other step marks
                    // it resolved.
                    task.LastError = op.ErrorCode;
                    ret = op.ProcessingResult;

                    if (ret == TaskProcessingNextStep.ScheduleAgain)
                    {
                        // Questionable, for some ScheduleAgain does not imply failure.
                        ReportFailure(input.ActivityLog);
                    }
                    else
                    {
                        ReportResolved(input.ActivityLog);
                    }
                }
                else if (op.ErrorCode == ScheduleTask.ErrorCode.NameAlreadyInUse)
                {
                    ZeroPenaltyLogger.ZPDebug(_logger, () => "Name already in use");
                    // Only the create actions leave this state. The local file is compared with
                    // the same-named server file, and metadata is written when they match. The
                    // task is purged on Success and retried on Failure, and task.LastError is left
                    // as it was.
                    if (ServerResolveTargetInPlace4File(fullPath,
                        input.TargetMD5, input.TargetTimeStamp,
                        parentMetadata, metadataRepoId, true) == ResolveStatus.Success)
                    {
                        ReportResolved(input.ActivityLog);
                        ret = TaskProcessingNextStep.PurgeTask;
                    }
                    else
                    {
                        ReportFailure(input.ActivityLog);
                        ret = TaskProcessingNextStep.ScheduleAgain;
                    }
                }
                else
                {
                    // ret is not assigned on this path, so it stays NeverToBeReached and
                    // HandleEvents leaves the stored task as it is.
                    ReportResolved(input.ActivityLog);
                }
            });

            return ret;
        }

        /// <summary>
        /// Entry point for a file rename. The new path comes from the task's name, and the old path
        /// comes from the same folder with TaskProp.GlobalHash as its file name. Both paths are
        /// locked together and hashed when present, and the old name is also the key for the
        /// original's record. Only LocallyRenamed is acted on; any other state leaves ret as
        /// NeverToBeReached.
        /// </summary>
        public TaskProcessingNextStep HandleTaskOnTwoFiles(ScheduleTask task)
        {
            var taskProp = task.Properties;
            TaskProcessingNextStep ret = TaskProcessingNextStep.NeverToBeReached;

            var wellDefPath = new WellDefPath(_sessionContext.FileSystemContext);
            var fullPath = wellDefPath.GetFullPath(_sessionContext.FileSystemContext.UserFileSystemLocation, taskProp.Path, taskProp.Name);

            // If the target file is being written by other processe, don't manipulate it temporaryly.
            if (Helper.IsFileLocked(fullPath))
            {
                task.LastError = ScheduleTask.ErrorCode.ResourceRestricted;
                return TaskProcessingNextStep.ScheduleAgain;
            }

            // Old and new paths share taskProp.Path, so a task can only express a rename within
            // one folder.
            var oldFullPath = wellDefPath.GetFullPath(_sessionContext.FileSystemContext.UserFileSystemLocation, taskProp.Path, taskProp.GlobalHash);

            // This overload locks both paths for the duration of the callback, so neither the old
            // nor the new file is handled elsewhere meanwhile through the same lock.
            LockLatticeFactory.Instance.RunWithLock(fullPath, oldFullPath, _sessionContext.FileSystemContext.UserFileSystemLocation.Length, () =>
            {
                var targetExist = File.Exists(fullPath);
                var orignalExist = File.Exists(oldFullPath);
                SyncMetadata targetMetadata = null, orignalMetadata = null;
                string metadataRepoId = string.Empty;

                var parentMetadata = _sessionContext.FileSystemContext.LookupMetadataByRelativePath(_sessionContext.LifeTimeContext.RootMetadata, taskProp.Path);
                if (parentMetadata != null)
                {
                    metadataRepoId = _sessionContext.FileSystemContext.GetSelfMetadataRepoId(parentMetadata.Path, parentMetadata.Name);
                    targetMetadata = _sessionContext.FileSystemContext.LookupMetadataByName(metadataRepoId, taskProp.Name);

                    // Need to use server-side md5 as lookup key
                    orignalMetadata = _sessionContext.FileSystemContext.LookupMetadataByName(metadataRepoId, taskProp.GlobalHash);
                }

                var input = new ActionInputParams
                {
                    IsTargetExist = targetExist,
                    TargetFullPath = fullPath,
                    TargetMetadata = targetMetadata,
                    ParentMetadata = parentMetadata,
                    TaskProp = taskProp,
                    IsOrignalExist = orignalExist,
                    OriginalFullPath = oldFullPath,
                    OriginalMetadata = orignalMetadata,
                    MetadataRepoId = metadataRepoId
                };

                if (input.IsTargetExist)
                {
                    input.TargetMD5 = ContentHash.GenerateFileContentHash(input.TargetFullPath);
                    input.TargetTimeStamp = ContentHash.RetrieveFileTimeStamp(input.TargetFullPath);
                }

                if (input.IsOrignalExist)
                {
                    input.OriginalMD5 = ContentHash.GenerateFileContentHash(input.OriginalFullPath);
                    input.OriginalTimeStamp = ContentHash.RetrieveFileTimeStamp(input.OriginalFullPath);
                }

                // Same keying rule as the single-file handler. This overload also takes
                // GlobalHash, and the folder flag is fixed to false.
                input.ActivityLog = new SyncActivity(task.State < ObjectState.RemotelyAdded ? input.TargetFullPath.GetHashCode().ToString() :
                     input.TaskProp.GlobalId.ToString(), input.TaskProp.GlobalHash, input.TaskProp.Name,
                     input.TargetFullPath, false,
                     input.TaskProp.Size, (SyncActivityEnum)input.TaskProp.State,
                     true, input.TaskProp.IsSharedViaSharelink);

                ActionOutputParams op = new ActionOutputParams
                {
                    HasBeenResolved = true,
                    ProcessingResult = TaskProcessingNextStep.PurgeTask
                };

                switch (task.State)
                {
                    case ObjectState.LocallyRenamed:
                        {
                            #region file rename on this machine
                            op = ActionOnFileRenamedOnThisMachine(input);
                            #endregion

                            if (op.HasBeenResolved)
                            {
                                task.LastError = op.ErrorCode;
                                ret = op.ProcessingResult;

                                if (ret == TaskProcessingNextStep.ScheduleAgain)
                                {
                                    ReportFailure(input.ActivityLog);
                                }
                                else
                                {
                                    ReportResolved(input.ActivityLog);
                                }
                            }
                            else
                            {
                                ReportResolved(input.ActivityLog);
                            }
                            break;
                        }
                }
            }); // End of file lock

            return ret;
        }

        /// <summary>
        /// Folder counterpart of HandleTaskOnSingleFile. There is no file-lock check and no content
        /// hash, and activity sizes are 0. An unresolved NameAlreadyInUse is settled with
        /// ServerResolveTargetInPlace4Directory, which matches by name only and may write metadata.
        /// </summary>
        public TaskProcessingNextStep HandleTaskOnSingleDirectory(ScheduleTask task)
        {
            var taskProp = task.Properties;
            var wellDefPath = new WellDefPath(_sessionContext.FileSystemContext);

            var fullPath = wellDefPath.GetFullPath(_sessionContext.FileSystemContext.UserFileSystemLocation, taskProp.Path, taskProp.Name);

            TaskProcessingNextStep ret = TaskProcessingNextStep.NeverToBeReached;
            LockLatticeFactory.Instance.RunWithLock(fullPath, _sessionContext.FileSystemContext.UserFileSystemLocation.Length, () =>
            {
                var exist = Directory.Exists(fullPath);
                var parentExist = Directory.Exists(Path.GetDirectoryName(fullPath));
                SyncMetadata targetMetadata = null;

                var parentMetadata = _sessionContext.FileSystemContext.LookupMetadataByRelativePath(_sessionContext.LifeTimeContext.RootMetadata, taskProp.Path);
                var metadataRepoId = string.Empty;
                if (parentMetadata != null)
                {
                    metadataRepoId = _sessionContext.FileSystemContext.GetSelfMetadataRepoId(parentMetadata.Path, parentMetadata.Name);
                    targetMetadata = _sessionContext.FileSystemContext.LookupMetadataByName(metadataRepoId, taskProp.Name);
                }

                var input = new ActionInputParams
                {
                    IsTargetExist = exist,
                    IsParentExist = parentExist,
                    TargetFullPath = fullPath,
                    TargetMetadata = targetMetadata,
                    ParentMetadata = parentMetadata,
                    TaskProp = taskProp,
                    MetadataRepoId = metadataRepoId
                };

                if (input.IsTargetExist)
                {
                    // a directory carries no content hash, only its time stamp
                    input.TargetTimeStamp = ContentHash.RetrieveDirectoryTimeStamp(input.TargetFullPath);
                }

                var isFolder = input.TaskProp.IsFolder;

                if (task.State == ObjectState.LocallyDeleted && targetMetadata != null)//We are processing a local deletion.
                {
                    isFolder = targetMetadata.IsFolder;
                }

                input.ActivityLog = new SyncActivity(task.State < ObjectState.RemotelyAdded ? input.TargetFullPath.GetHashCode().ToString() :
                    input.TaskProp.GlobalId.ToString(), input.TaskProp.Name, input.TargetFullPath, isFolder,
                    0, (SyncActivityEnum)input.TaskProp.State,
                    true, input.TaskProp.IsSharedViaSharelink);

                ActionOutputParams op = new ActionOutputParams
                {
                    HasBeenResolved = true,
                    ProcessingResult = TaskProcessingNextStep.PurgeTask
                };

                // Dispatches to the folder actions; LocallyDeleted shares
                // ActionOnFileOrDirDeletedOnThisMachine with files, which chooses the folder path
                // from the record's own flag.
                if (task.State == ObjectState.LocallyAdded)
                {
                    op = ActionOnDirCreatedOnThisMachine(input);
                }
                else if (task.State == ObjectState.LocallyDeleted)
                {
                    op = ActionOnFileOrDirDeletedOnThisMachine(input);
                }
                else if (task.State == ObjectState.LocallyModified)
                {
                    op = ActionOnDirContentChangeOnThisMachine(input);
                }
                else if (task.State == ObjectState.RemotelyAdded)
                {
                    op = ActionOnDirCreatedOnServer(input, task.Attempts);
                }
                else if (task.State == ObjectState.RemotelyDeleted)
                {
                    op = ActionOnDirDeletedOnServer(input);
                }

                if (op.HasBeenResolved)
                {
                    task.LastError = op.ErrorCode;
                    ret = op.ProcessingResult;

                    if (ret == TaskProcessingNextStep.ScheduleAgain)
                    {
                        ReportFailure(input.ActivityLog);
                    }
                    else
                    {
                        ReportResolved(input.ActivityLog);
                    }
                }
                else if (op.ErrorCode == ScheduleTask.ErrorCode.NameAlreadyInUse)
                {
                    if (ServerResolveTargetInPlace4Directory(fullPath, input.TargetTimeStamp,
                        parentMetadata, metadataRepoId, true) == ResolveStatus.Success)
                    {
                        ret = TaskProcessingNextStep.PurgeTask;
                        ReportResolved(input.ActivityLog);
                    }
                    else
                    {
                        ret = TaskProcessingNextStep.ScheduleAgain;
                        ReportFailure(input.ActivityLog);
                    }
                }
                else
                {
                    // As in the file handler, ret stays NeverToBeReached here and the stored task
                    // is left untouched.
                    ReportResolved(input.ActivityLog);
                }
            });
            return ret;
        }

        /// <summary>
        /// Folder-rename counterpart of HandleTaskOnTwoFiles. Existence is checked with
        /// Directory.Exists, only time stamps are read, and the activity entry is marked as a
        /// folder of size 0. Unlike the file version, the lock is taken without first testing
        /// whether the path is in use.
        /// </summary>
        public TaskProcessingNextStep HandleTaskOnTwoDirectories(ScheduleTask task)
        {
            var taskProp = task.Properties;

            TaskProcessingNextStep ret = TaskProcessingNextStep.NeverToBeReached;

            var wellDefPath = new WellDefPath(_sessionContext.FileSystemContext);
            var fullPath = wellDefPath.GetFullPath(_sessionContext.FileSystemContext.UserFileSystemLocation, taskProp.Path, taskProp.Name);
            var oldFullPath = wellDefPath.GetFullPath(_sessionContext.FileSystemContext.UserFileSystemLocation, taskProp.Path, taskProp.GlobalHash);

            LockLatticeFactory.Instance.RunWithLock(fullPath, oldFullPath, _sessionContext.FileSystemContext.UserFileSystemLocation.Length, () =>
            {
                var targetExist = Directory.Exists(fullPath);
                var orignalExist = Directory.Exists(oldFullPath);
                SyncMetadata targetMetadata = null, orignalMetadata = null;
                var metadataRepoId = string.Empty;


                var parentMetadata = _sessionContext.FileSystemContext.LookupMetadataByRelativePath(_sessionContext.LifeTimeContext.RootMetadata, taskProp.Path);
                if (parentMetadata != null)
                {
                    metadataRepoId = _sessionContext.FileSystemContext.GetSelfMetadataRepoId(parentMetadata.Path, parentMetadata.Name);
                    targetMetadata = _sessionContext.FileSystemContext.LookupMetadataByName(metadataRepoId, taskProp.Name);

                    // Need to use server-side md5 as lookup key
                    orignalMetadata = _sessionContext.FileSystemContext.LookupMetadataByName(metadataRepoId, taskProp.GlobalHash);
                }

                var input = new ActionInputParams
                {
                    IsTargetExist = targetExist,
                    TargetFullPath = fullPath,
                    TargetMetadata = targetMetadata,
                    ParentMetadata = parentMetadata,
                    TaskProp = taskProp,
                    IsOrignalExist = orignalExist,
                    OriginalFullPath = oldFullPath,
                    OriginalMetadata = orignalMetadata,
                    MetadataRepoId = metadataRepoId
                };
                if (input.IsTargetExist)
                {
                    input.TargetTimeStamp = ContentHash.RetrieveDirectoryTimeStamp(input.TargetFullPath);
                }

                if (input.IsOrignalExist)
                {
                    input.OriginalTimeStamp = ContentHash.RetrieveDirectoryTimeStamp(input.OriginalFullPath);
                }

                input.ActivityLog = new SyncActivity(task.State < ObjectState.RemotelyAdded ? input.TargetFullPath.GetHashCode().ToString() :
                        input.TaskProp.GlobalId.ToString(), input.TaskProp.GlobalHash, input.TaskProp.Name, input.TargetFullPath, true,
                        0, (SyncActivityEnum)input.TaskProp.State, true, input.TaskProp.IsSharedViaSharelink);

                ActionOutputParams op = new ActionOutputParams
                {
                    HasBeenResolved = true,
                    ProcessingResult = TaskProcessingNextStep.PurgeTask
                };

                switch (task.State)
                {
                    case ObjectState.LocallyRenamed:
                        {
                            #region directory rename on this machine
                            op = ActionOnDirRenamedOnThisMachine(input);
                            #endregion

                            if (op.HasBeenResolved)
                            {
                                task.LastError = op.ErrorCode;
                                ret = op.ProcessingResult;

                                if (ret == TaskProcessingNextStep.ScheduleAgain)
                                {
                                    ReportFailure(input.ActivityLog);
                                }
                                else
                                {
                                    ReportResolved(input.ActivityLog);
                                }
                            }
                            else
                            {
                                ReportResolved(input.ActivityLog);
                            }

                            break;
                        }
                }
            }); // end of dir lock
            return ret;
        }

        #region remote resolution part
        /// <summary>
        /// Brings a file added or changed on the server down to disk. After ruling out a missing
        /// parent, it sorts the local state. An untracked same-named file, a record of another
        /// item, a repeated event or a local edit each end in a resolve helper or a purge. Only an
        /// unchanged tracked file or a missing one falls through. The content is then fetched into
        /// the trash folder under its BlobId and placed by SafeFileMethods, which creates or
        /// updates depending on whether the file existed.
        /// </summary>
        private ActionOutputParams ActionOnFileCreatedOrUpdatedOnServer(
            ActionInputParams input, int attempts)
        {
            var result = new ActionOutputParams();

            input.ActivityLog.GlobalHash = input.TaskProp.GlobalHash;
            input.ActivityLog.GlobalPHash = input.TaskProp.GlobalPHash;

            // Without a parent record there is no repository in which to record the new item, so
            // the task is dropped.
            if (input.ParentMetadata == null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-no-parent-metadata"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            // With the parent folder missing on disk there is no folder to write into, so this
            // event is dropped too.
            if (!input.IsParentExist)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-no-parent"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            var isNewFile = false;

            // Target file exists and target metadata exists, we need to do metadata lookup.
            if (input.IsTargetExist)
            {
                if (input.TargetMetadata == null)
                {
                    ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-target-in-place-but-no-metadata"));
                    // A local file with this name but no record: the helper compares it with the
                    // server copy and writes metadata on a match, or moves the local file aside.
                    // Success reschedules so the next run sees that new state; Failure drops the
                    // task.
                    if (ServerResolveTargetInPlace4File(input.TargetFullPath, input.TargetMD5, input.TargetTimeStamp, input.ParentMetadata, input.MetadataRepoId, true) == ResolveStatus.Success)
                    {
                        result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                    }
                    else
                    {
                        result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                    }
                    return result;
                }
                // The name is tracked, but under another server id. The stored record is
                // re-checked against the server, and this event is rescheduled when that check
                // completes.
                if (input.TaskProp.GlobalId != input.TargetMetadata.GlobalId)
                {
                    ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-conflict-metadata-on-add"));
                    if (LocalResolveMetadataInPlace4File(input.TargetFullPath, input.TargetMD5, input.TargetTimeStamp, input.TargetMetadata, input.MetadataRepoId) == ResolveStatus.Success)
                    {
                        result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                    }
                    else
                    {
                        result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                    }
                    return result;
                }
                // The same id and the same BlobId mean the local copy already holds this content,
                // as with an event repeated after a download.
                if (input.TaskProp.GlobalId == input.TargetMetadata.GlobalId && input.TaskProp.BlobId == input.TargetMetadata.BlobId)
                {
                    ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-redundant-remote-event"));
                    result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                    return result;
                }
                // Reaching here means the same id but a different BlobId. If the local file also
                // changed since its record was written, both sides changed, and the helper
                // compares with the server copy without writing metadata. An unchanged local file
                // falls through and is replaced by the download.
                if (input.TargetMetadata.FileContentChanged(input.TargetTimeStamp, input.TargetMD5))
                {
                    ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-target-in-place"));
                    // Just leave the client side file unchanged, just like Windows Explorer.
                    if (ServerResolveTargetInPlace4File(input.TargetFullPath, input.TargetMD5, input.TargetTimeStamp, input.ParentMetadata, input.MetadataRepoId, false) == ResolveStatus.Success)
                    {
                        result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                    }
                    else
                    {
                        result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                    }
                    return result;
                }
            }
            else
            {
                var parentGlobalHash = input.ParentMetadata.GlobalHash;
                if (IsExternalItem(parentGlobalHash))
                {
                    result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                    return result;
                }

                if (input.TargetMetadata != null)
                {
                    ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-no-target-but-metadata"));
                    // A record for a file that is gone locally is stale. Removing it and
                    // rescheduling makes the next run take the new-file path with isNewFile set.
                    input.TargetMetadata.RemoveFromRepo(input.MetadataRepoId, () => { });
                    result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                    return result;
                }

                isNewFile = true;
            }

            ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-create-or-update-file"));

            #region resolve by downloading
            var taskProp = input.TaskProp as RemoteTaskProperty;
            // The trash path is keyed by BlobId, so a content version already fetched by an
            // earlier attempt can be reused instead of downloaded again.
            var trashFilePath = _sessionContext.FileSystemContext.GetFullPathInTrash(taskProp.BlobId);

            var fileSystemLocation = _sessionContext.FileSystemContext.UserFileSystemLocation;
            var needReDownload = true;
            // A cached copy is reused only when its length equals the expected size. For Size
            // 2048, a 2048-byte trash file skips the download, while a 1000-byte leftover from an
            // interrupted transfer is deleted and fetched again.
            if (File.Exists(trashFilePath))
            {
                var fileInfo = new FileInfo(trashFilePath);
                if (fileInfo.Length == taskProp.Size)
                {
                    needReDownload = false;
                }
                else
                {
                    File.Delete(trashFilePath);
                }
            }

            if (needReDownload)
            {
                // As the inline note says, BlobId "0" or size 0 denotes an empty file, which is
                // created locally without any transfer.
                if (taskProp.BlobId == "0" || taskProp.Size == 0) // an empty file
                {
                    WellDefPath.CreateEmptyFile(trashFilePath);

                    _sessionContext.InstanceContext.SyncActivityService.Enqueue(input.ActivityLog);
                }
                else
                {
                    var errorCode = default(DownloadErrorCode);
                    string errorMsg = null;

                    // Download reports problems through errorCode and errorMsg; a null stream
                    // writes nothing, and the codes are examined after the using block.
                    using (var stream = _sessionContext.Client.FileApi.Download(taskProp.GlobalHash, taskProp.BlobId, ref errorCode, ref errorMsg))
                    {
                        if (stream != null)
                        {
                            FileInfo oldFileInfo = null;
                            FileInfo newFileInfo = null;

                            // The current local file's size is captured before the write so it can
                            // be compared with the download. The path is joined with a backslash,
                            // as on Windows.
                            string currentFilePath = fileSystemLocation + "\\" + taskProp.PathAndName;

                            if (File.Exists(currentFilePath))
                            {
                                oldFileInfo = new FileInfo(currentFilePath);
                            }

                            Helper.Write(stream, trashFilePath);

                            if (File.Exists(trashFilePath))
                            {
                                newFileInfo = new FileInfo(trashFilePath);
                            }

                            // When both sizes are known and differ, the activity is enqueued and a
                            // warning notification is raised unless the local file was empty.
                            // Equal sizes raise nothing even if the bytes differ.
                            if (oldFileInfo != null && newFileInfo != null)
                            {
                                if (newFileInfo.Length != oldFileInfo.Length)
                                {
                                    _sessionContext.InstanceContext.SyncActivityService.Enqueue(input.ActivityLog);

                                    if (oldFileInfo.Length != 0)
                                    {
                                        WorkContext.NotificationService.Enqueue(new CyleNo.WinApp.BLL.Notification.Notification("File " + taskProp.Name + " has been edited on server", NotificationEnum.Warning));
                                    }
                                }
                            }
                        }
                    }

                    // Transient errors retry, and OutdatedResource or ResourceNotFound drop the
                    // task. Any other code, including the default value, goes on to the checks
                    // below.
                    if (errorCode == DownloadErrorCode.MayGoThrough || errorCode == DownloadErrorCode.ApiFailure)
                    {
                        ZeroPenaltyLogger.ZPDebug(_logger, () => $"LocalException/ServerException: {errorMsg}");
                        result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                        return result;
                    }
                    else if (errorCode == DownloadErrorCode.OutdatedResource)
                    {
                        ZeroPenaltyLogger.ZPDebug(_logger, () => $"{taskProp.BlobId} outdated");
                        result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                        return result;
                    }
                    else if (errorCode == DownloadErrorCode.ResourceNotFound)
                    {
                        ZeroPenaltyLogger.ZPDebug(_logger, () => $"{taskProp.BlobId} error with download {errorMsg}");
                        result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                        return result;
                    }
                }
            }

            // The trash copy is checked whatever path produced it. If it is missing or has the
            // wrong length, the task retries as Unknown, and the next attempt deletes a
            // wrong-length copy before downloading again.
            if (!File.Exists(trashFilePath))
            {
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.Unknown);
                return result;
            }

            // Continue to resolve the downloaded file
            var downloadedFileInfo = new FileInfo(trashFilePath);
            if (downloadedFileInfo.Length != input.TaskProp.Size)
            {
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.Unknown);
                return result;
            }

            // isNewFile is true only when the target was absent and had no record. SafeFileMethods
            // places the trash copy at the target and returns the resulting record; a null result
            // is treated as failure.
            SyncMetadata syncMetadata = isNewFile
                ? _sessionContext.InstanceContext.SafeFileMethods.CreateFile(input, trashFilePath)
                : _sessionContext.InstanceContext.SafeFileMethods.UpdateFile(input, trashFilePath);

            if (syncMetadata != null)
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);

                // Only a new file raises the metadata and local file counters; an update changes
                // neither.
                if (isNewFile)
                {
                    _sessionContext.SyncMetric.UpdateMetadataCounterBy(true, 1);
                    _sessionContext.SyncMetric.UpdateLocalCounterBy(true, 1);
                }

                ReportSuccess(input.ActivityLog, null, syncMetadata.Size);
                _sessionContext.InstanceContext.SyncActivityService.Enqueue(input.ActivityLog);
            }
            else if (attempts >= 3)
            {
                // A failed placement retries until task.Attempts reaches 3. With attempts 2 the
                // task is scheduled again; with 3 or more it is purged as Unknown.
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask, ScheduleTask.ErrorCode.Unknown);
            }
            else
            {
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.Unknown);
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Creates locally a folder that was added on the server, then downloads its whole subtree.
        /// The local-state checks mirror the file version without any content comparison. An
        /// untracked same-named folder goes to ServerResolveTargetInPlace4Directory, a foreign id
        /// goes to the in-place record check, a matching id ends the task, and a stale record for a
        /// missing folder is removed before a retry.
        /// </summary>
        private ActionOutputParams ActionOnDirCreatedOnServer(
            ActionInputParams input, int attempts)
        {
            var result = new ActionOutputParams();

            input.ActivityLog.GlobalHash = input.TaskProp.GlobalHash;
            input.ActivityLog.GlobalPHash = input.TaskProp.GlobalPHash;

            if (input.ParentMetadata == null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-no-parent-metadata"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            if (!input.IsParentExist)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-no-parent"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            {
                // Target resource exists and target metadata exists, we need to do metadata lookup.
                if (input.IsTargetExist)
                {
                    if (input.TargetMetadata == null)
                    {
                        ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-target-in-place-but-no-metadata"));
                        if (ServerResolveTargetInPlace4Directory(input.TargetFullPath, input.TargetTimeStamp, input.ParentMetadata, input.MetadataRepoId, true) == ResolveStatus.Success)
                        {
                            result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                        }
                        else
                        {
                            result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                        }
                        return result;
                    }

                    if (input.TaskProp.GlobalId != input.TargetMetadata.GlobalId)
                    {
                        // This part demands careful analysis

                        /* Possible scenarios:
                         * 1, redundant remote event, which will lead to wonder re-creation sequence;
                           2, target_metadata got lost, not caring in this refactoring work
                        */

                        ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-conflict-metadata-on-add"));
                        if (LocalResolveMetadataInPlace4Directory(input.TargetFullPath, input.TargetMetadata, input.MetadataRepoId) == ResolveStatus.Success)
                        {
                            result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                        }
                        else
                        {
                            result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                        }
                        return result;
                    }

                    if (input.TaskProp.GlobalId == input.TargetMetadata.GlobalId)
                    {
                        ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-redundant-remote-event"));
                        // already did create new sync dir on local FS (maybe through server side download), we're done
                        result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                        return result;
                    }
                }
                else if (input.TargetMetadata != null)
                {
                    // the local version is already gone, but the metadata exist
                    ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-metadata-in-place"));
                    // The folder is gone locally but its record remains; dropping the record and
                    // rescheduling lets the next run create the folder afresh.
                    input.TargetMetadata.RemoveFromRepo(input.MetadataRepoId, () => { });
                    result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                    return result;
                }
            }

            ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-make-dir"));
            // SafeFileMethods creates the folder and returns its record; null is treated as
            // failure.
            var syncMetadata = _sessionContext.InstanceContext.SafeFileMethods.CreateDirectory(input);

            if (syncMetadata != null)
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                _sessionContext.SyncMetric.UpdateMetadataCounterBy(false, 1);
                _sessionContext.SyncMetric.UpdateLocalCounterBy(false, 1);
                ReportSuccess(input.ActivityLog);

                long maxRevision = 0;
                // A newly created folder is filled by downloading its whole subtree from
                // syncMetadata. The revision counter is passed by reference and ignored afterwards.
                _sessionContext.Command.DownloadEntireSystemHelper(null, syncMetadata, true, ref maxRevision);
            }
            else
            {
                // get NULM on the same path - it's probably our own ghost in most cases, pay
                // attentin lateron
                var path = input.TargetFullPath;
                // After three attempts, a folder that exists on disk is accepted and the task is
                // dropped as Unknown; while the folder is missing the task keeps retrying. For
                // example, attempts 3 with the folder present purges, and attempts 5 with it
                // absent schedules again.
                if (attempts >= 3 && Directory.Exists(path))
                {
                    result.SetProcessingResult(TaskProcessingNextStep.PurgeTask, ScheduleTask.ErrorCode.Unknown);
                }
                else
                {
                    result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.Unknown);
                }
            }
            // Enqueued on every path that reached the create call, whether or not it succeeded.
            _sessionContext.InstanceContext.SyncActivityService.Enqueue(input.ActivityLog);
            return result;
        }


        private bool IsExternalItem(string globalHash)
        {
            return false;
        }

        /// <summary>
        /// Moves a local file to a free my- name in the same folder, going through a temporary name
        /// with the configured temp extension. It returns the intended new path whether or not the
        /// move worked, and callers test File.Exists on it to tell. For example, dir\a.txt becomes
        /// dir\my-a.txt when that name is free.
        /// </summary>
        private string RenameLocalFile(string fullpath)
        {
            string dir = Path.GetDirectoryName(fullpath);
            string fileName = Path.GetFileName(fullpath);

            string candidate = FindAvailableName(dir, fileName);
            string candidateFullPath = WellDefPath.GetStaticFullPath(dir, candidate);
            string candidateFullPathTmp = candidateFullPath + Configurations.Instance.SystemTmpExtension;

            try
            {
                // The first move lands on the temporary name and the second on the final name. An
                // exception from either move is logged and not rethrown.
                File.Move(fullpath, candidateFullPathTmp);

                File.Move(candidateFullPathTmp, candidateFullPath);
                return candidateFullPath;
            }
            catch (Exception ex)
            {
                this._logger.Error(ex);
                // The temporary file may hold the only copy, so it goes back to its first name, or
                // stays where it is when that name is taken again.
                if (File.Exists(candidateFullPathTmp) && !File.Exists(fullpath))
                {
                    File.Move(candidateFullPathTmp, fullpath);
                }
            }

            return candidateFullPath;
        }

        /// <summary>
        /// find one item on my-left shoulder to coexist
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static string FindAvailableName(string dir, string fileName)
        {
            // Tries my-name first, then my-1-name, my-2-name and so on. With my-a.txt and
            // my-1-a.txt present, the result is my-2-a.txt. Only File.Exists is consulted for each
            // candidate.
            int index = 0;
            string candidate = string.Empty;
            while (true)
            {
                if (index > 0)
                {
                    candidate = string.Format("my-{0}-{1}", index, fileName);
                }
                else
                {
                    candidate = string.Format("my-{0}", fileName);
                }
                if (!File.Exists(Path.Combine(dir, candidate)))
                {
                    break;
                }
                index++;
            }
            return candidate;
        }

        /// <summary>
        /// Settles a clash between a local file and a same-named server file. It searches the
        /// parent's server children, requires exactly one non-folder with that name compared
        /// case-insensitively, fetches its content into the trash by ContentId, and compares MD5s.
        /// Equal content optionally records metadata so the file counts as synced. Different
        /// content moves the local file to a my- name and queues it as a new local file, leaving
        /// the original name for the server copy.
        /// </summary>
        private ResolveStatus ServerResolveTargetInPlace4File(string fullpath, string targetMd5,
            DateTime targetTimeStamp, SyncMetadata parentMetadata, string metadataRepoId, bool writeMetadataOnNeed)
        {
            string fileName = Path.GetFileName(fullpath);

            var children = _sessionContext.Client.FileApi.SearchChildren(parentMetadata.GlobalHash, 1, 1, 0, 100000, fileName, "");

            if (children.AnyExceptionOnAPICall)
            {
                return ResolveStatus.Failure;
            }

            if (children.HasLogicError) // note some logic errors imply irrecoverable resolution
            {
                return ResolveStatus.Success;
            }

            var matches = children.GetData();
            matches = matches.Where(x => string.Equals(x.Name, fileName, StringComparison.CurrentCultureIgnoreCase) &&
                                         !string.Equals(x.Mime, "Directory", StringComparison.CurrentCultureIgnoreCase));
            // Zero or several matches cannot be paired with the local file, so the helper reports
            // Success and changes nothing.
            if (matches.Count() != 1)
            {
                return ResolveStatus.Success;
            }

            var file = matches.First() as FileModel;
            var candidatePath = _sessionContext.FileSystemContext.GetFullPathInTrash(file.ContentId);

            ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format("Download the file content to the local machine: {0}", candidatePath));
            // The trash copy is reused when it is present with the server's size, the same rule
            // the remote download path uses.
            if (!File.Exists(candidatePath) || new FileInfo(candidatePath).Length != file.Size)
            {
                if (file.ContentId == "0" || file.Size == 0) // an empty file
                {
                    WellDefPath.CreateEmptyFile(candidatePath);
                }
                else
                {
                    var errorCode = default(DownloadErrorCode);
                    string errorMsg = null;
                    using (var stream = _sessionContext.Client.FileApi.Download(file.Hash, file.ContentId, ref errorCode, ref errorMsg))
                    {
                        if (stream != null)
                        {
                            Helper.Write(stream, candidatePath);
                        }
                    }

                    // Retryable errors report Failure, while outdated or missing content reports
                    // Success, ending the resolution without a match.
                    if (errorCode == DownloadErrorCode.MayGoThrough || errorCode == DownloadErrorCode.ApiFailure)
                    {
                        ZeroPenaltyLogger.ZPDebug(_logger, () => "Download localException/serverException:" + errorMsg);
                        return ResolveStatus.Failure;
                    }
                    else if (errorCode == DownloadErrorCode.OutdatedResource)
                    {
                        return ResolveStatus.Success;
                    }
                    else if (errorCode == DownloadErrorCode.ResourceNotFound)
                    {
                        ZeroPenaltyLogger.ZPDebug(_logger, () => "Other download error:" + errorMsg);
                        return ResolveStatus.Success;
                    }
                }
            }

            if (!File.Exists(candidatePath))
            {
                // Oops, more efforts needed
                return ResolveStatus.Failure;
            }
            // Continue to handle the downloaded file
            var candidateMd5 = ContentHash.GenerateFileContentHash(candidatePath);

            // string.Equals here is ordinal and case-sensitive, and both hashes come from
            // ContentHash. When writeMetadataOnNeed is false, as in the both-sides-changed case, a
            // match leaves the metadata untouched.
            if (string.Equals(targetMd5, candidateMd5))
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => "Md5 matches between the local file and the remote copy");
                if (writeMetadataOnNeed)
                {
                    var metadata = new SyncMetadata(file.MakeProperties(_sessionContext.FileSystemContext, true), 0, null, null, targetMd5, targetTimeStamp, 0, file.Revision);
                    metadata.AddIntoRepo(metadataRepoId, () => { });
                }
                return ResolveStatus.Success;
            }

            ZeroPenaltyLogger.ZPDebug(_logger, () => "Md5 does not match, and rename follows");
            // The local file is moved aside rather than overwritten, so neither version is lost.
            // The queued add uploads it under its new name, with its folder given relative to the
            // user root.
            var candidateFullPath = RenameLocalFile(fullpath);
            if (File.Exists(candidateFullPath))
            {
                var fileBaseName = Path.GetFileName(candidateFullPath);
                var parent = Path.GetDirectoryName(candidateFullPath);
                var relativeDir = _sessionContext.FileSystemContext.GetRelativePathToUserRoot(parent);

                ScheduleTask st = new ScheduleTask(PropertyFactory.MakeLocallyAddedEventProp(fileBaseName, relativeDir, false));
                st.AddScheduleTask(_sessionContext.FileSystemContext);

                return ResolveStatus.Success;
            }

            return ResolveStatus.Failure;
        }

        /// <summary>
        /// Matches by name only. A single same-named server folder counts as a match and, when
        /// asked, its metadata is written with the local time stamp and no MD5. Zero or several
        /// matches also return Success.
        /// </summary>
        private ResolveStatus ServerResolveTargetInPlace4Directory(string fullpath, DateTime targetTimeStamp, SyncMetadata parentMetadata, string metadataRepoId, bool writeMetadataOnNeed)
        {
            string dirName = Path.GetFileName(fullpath);
            Tuple<int, int, long, bool> result;

            var children = _sessionContext.Client.FileApi.ListFiles(parentMetadata.GlobalHash, 1, 1, 0, 100000, dirName, "", out result);
            if (children.AnyExceptionOnAPICall)
            {
                return ResolveStatus.Failure;
            }

            if (children.HasLogicError)
            {
                return ResolveStatus.Success;
            }

            var matches = children.GetData();
            matches = matches.Where(x =>
                    string.Equals(x.Name, dirName, StringComparison.CurrentCultureIgnoreCase) &&
                    string.Equals(x.Mime, "Directory", StringComparison.CurrentCultureIgnoreCase));

            if (matches.Count() != 1)
            {
                return ResolveStatus.Success;
            }


            if (writeMetadataOnNeed)
            {
                var file = matches.First();
                var metadata = new SyncMetadata(file.MakeProperties(_sessionContext.FileSystemContext, true), 0, null, null, null, targetTimeStamp, 0, file.Revision);
                metadata.AddIntoRepo(metadataRepoId, () => { });
            }
            return ResolveStatus.Success;
        }

        /// <summary>
        /// Re-checks a stored file record against the server item named by its GlobalHash and
        /// queues the task that brings the two back in line. If the server item is deleted, it
        /// queues a remote task built from the record. If the content changed on the server, it
        /// queues a remote task with the server's size, ContentId and revision. If only the local
        /// file changed, it queues a locally-modified task. A logic error from Info drops the
        /// record, and only an API exception returns Failure.
        /// </summary>
        private ResolveStatus LocalResolveMetadataInPlace4File(string fullPath, string targetMd5, DateTime targetTimeStamp, SyncMetadata metadata, string metadataRepoId)
        {
            var response = _sessionContext.Client.FileApi.Info(metadata.GlobalHash);
            if (response.AnyExceptionOnAPICall)
            {
                return ResolveStatus.Failure;
            }

            if (response.HasLogicError)
            {
                metadata.RemoveFromRepo(metadataRepoId, () => { });
                return ResolveStatus.Success;
            }
            var file = response.GetData();

            if (file.IsDeleted)
            {
                ScheduleTask st = new ScheduleTask(new RemoteTaskProperty(metadata.GlobalId, metadata.GlobalHash, metadata.GlobalPId, metadata.GlobalPHash, metadata.Name, metadata.Path, metadata.Size, metadata.IsFolder, metadata.BlobId, metadata.Revision, false, metadata.IsSharedViaSharelink));
                st.AddScheduleTask(_sessionContext.FileSystemContext);
                return ResolveStatus.Success;
            }

            // The server item is used as a FileModel, and its ContentId is compared with the
            // record's BlobId.
            var fileModel = file as FileModel;
            if (fileModel.ContentId != metadata.BlobId)
            {
                ScheduleTask st = new ScheduleTask(new RemoteTaskProperty(metadata.GlobalId, metadata.GlobalHash, metadata.GlobalPId, metadata.GlobalPHash, metadata.Name, metadata.Path, file.Size, metadata.IsFolder, fileModel.ContentId, file.Revision, true, metadata.IsSharedViaSharelink));
                st.AddScheduleTask(_sessionContext.FileSystemContext);
                return ResolveStatus.Success;
            }


            // Local change is judged only after the server side is found unchanged, so a file
            // changed on both sides gets the remote task, not the upload.
            if (!metadata.FileContentChanged(targetTimeStamp, targetMd5))
            {
                return ResolveStatus.Success;
            }

            ScheduleTask st2 = new ScheduleTask(PropertyFactory.MakeLocallyModifiedItemProp(metadata.Name, metadata.Path, metadata.IsFolder));
            st2.AddScheduleTask(_sessionContext.FileSystemContext);

            return ResolveStatus.Success;
        }

        /// <summary>
        /// Only a server deletion or a logic error leads to action; a folder that still exists on
        /// the server leaves the record as it is.
        /// </summary>
        private ResolveStatus LocalResolveMetadataInPlace4Directory(string fullPath, SyncMetadata metadata, string metadataRepoId)
        {
            var response = _sessionContext.Client.FileApi.Info(metadata.GlobalHash);
            if (response.AnyExceptionOnAPICall)
            {
                return ResolveStatus.Failure;
            }

            if (response.HasLogicError)
            {
                metadata.RemoveFromRepo(metadataRepoId, () => { });
                return ResolveStatus.Success;
            }

            if (response.GetData().IsDeleted)
            {
                ScheduleTask st = new ScheduleTask(new RemoteTaskProperty(metadata.GlobalId, metadata.GlobalHash, metadata.GlobalPId, metadata.GlobalPHash, metadata.Name, metadata.Path, metadata.Size, metadata.IsFolder, metadata.BlobId, metadata.Revision, false, metadata.IsSharedViaSharelink));
                st.AddScheduleTask(_sessionContext.FileSystemContext);
                return ResolveStatus.Success;
            }


            return ResolveStatus.Success;
        }
        #endregion
        /// <summary>
        /// Carries a local deletion of a file or folder to the server, with the item identified by
        /// its stored record. With no record there is nothing on the server to remove. When the
        /// item exists again, the deletion is treated as superseded and the record is re-checked in
        /// place instead. A successful remove updates the counters, by a full rescan for folders.
        /// </summary>
        private ActionOutputParams ActionOnFileOrDirDeletedOnThisMachine(ActionInputParams input)
        {
            var result = new ActionOutputParams();

            input.ActivityLog.GlobalHash = input.TaskProp.GlobalHash;
            input.ActivityLog.GlobalPHash = input.TaskProp.GlobalPHash;

            if (input.TargetMetadata == null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-no-metadata"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            // local rm resolution, if target exist
            // This isn't exactly correct semantically, but practically since it's possible for 
            // a sync tool user to recursively delete the dir and then recreate it locally.
            // And thus we need expanded coverage of the local rm resolution rules here to periodically "recover"
            // local deleted resources from metadata (that we haven't been informed server deletion yet).
            // Hence ResourceNotFound or other exceptions on the server-side when resolving local renames are not exceptional at all.
            if (input.IsTargetExist)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-resolve-metadata-in-place"));

                _sessionContext.InstanceContext.SyncActivityService.Enqueue(input.ActivityLog);

                // Here Success of the in-place check purges and Failure retries. The file variant
                // receives the MD5 and time stamp freshly read under the lock.
                if ((input.TargetMetadata.IsFolder ? LocalResolveMetadataInPlace4Directory(input.TargetFullPath, input.TargetMetadata, input.MetadataRepoId) : LocalResolveMetadataInPlace4File(input.TargetFullPath, input.TargetMD5, input.TargetTimeStamp, input.TargetMetadata, input.MetadataRepoId)) == ResolveStatus.Success)
                {
                    result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                }
                else
                {
                    result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain);
                }
                return result;
            }

            ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "local-rm-api"));

            _sessionContext.InstanceContext.SyncActivityService.Enqueue(input.ActivityLog);

            // The stored record and repo id go with the path, so the server call can find the item
            // and its record.
            var response = _sessionContext.Command.SyncRmOpToServer(
                input.TaskProp as LocalTaskProperty, input.TargetMetadata,
                input.MetadataRepoId, input.TargetFullPath);

            if (response == CommandResponse.Success)
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);

                if (input.TargetMetadata.IsFolder)
                {
                    // A folder removal can change many counts at once. Both the local tree under
                    // the sync root and the metadata tree are rescanned, each seeded with
                    // totalFiles = 1 and totalDirs = 0, and the counters are replaced rather than
                    // adjusted.
                    var totalFiles = 1;
                    var totalDirs = 0;
                    long totalSize = 0;
                    DirAndFileCounter.Scan(_sessionContext.FileSystemContext.UserCylenoRootFolder, ref totalFiles, ref totalDirs, ref totalSize);
                    _sessionContext.SyncMetric.UpdateLocalCounters(totalDirs, totalFiles);
                    _sessionContext.SyncMetric.UpdateLocalUsage(totalSize);                    

                    totalFiles = 1;
                    totalDirs = 0;
                    _sessionContext.InstanceContext.LocalFileSystemScanner.ScanMetadata(
                        _sessionContext.LifeTimeContext.RootMetadata, ref totalFiles,
                        ref totalDirs);
                    _sessionContext.SyncMetric.UpdateMetadataCounters(totalDirs,
                        totalFiles);

                    // The removed folder's size is fetched from the server by GlobalId and
                    // subtracted from usage; a null or failed response skips this step.
                    var infoResponse = _sessionContext.Client.FileApi.Info(input.TaskProp.GlobalId.ToString());
                    if (infoResponse != null && infoResponse.Ok)
                    {
                        var deletedFilesize = infoResponse.GetData().Size;
                        _sessionContext.SyncMetric.UpdateUsageBy(false, deletedFilesize);
                    }
                }
                else
                {
                    // For a file, only the metadata counter drops by one; the file's size is
                    // recorded on the activity entry below.
                    _sessionContext.SyncMetric.UpdateMetadataCounterBy(true, -1);
                }

                ReportSuccess(input.ActivityLog, null, input.TargetMetadata.Size);
            }
            else if (response == CommandResponse.WillNeverGoThrough)
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
            }
            else if (response == CommandResponse.InvokeApiFailure)
            {
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.ServerCommunication);
            }
            else
            {
                // Unlike the create actions, unknown responses here retry as ServerRetError
                // instead of purging.
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.ServerRetError);
            }
            return result;
        }

        /// <summary>
        /// Size in bytes of the file at path; folders and missing paths give 0.
        /// </summary>
        private long CalculateSize(string path, bool isFolder)
        {
            if (isFolder)
            {
                return 0;
            }
            if (File.Exists(path))
            {
                FileInfo fi = new FileInfo(path);
                return fi.Length;
            }
            return 0;
        }

        /// <summary>
        /// Removes locally a file that was deleted on the server, but only while the local file is
        /// still the synced version of that same item. For a missing file, only a matching record
        /// is removed. An untracked or reused name is left alone. A locally edited file keeps its
        /// content while its record is dropped.
        /// </summary>
        private ActionOutputParams ActionOnFileDeletedOnServer(ActionInputParams input)
        {
            #region directory resolution
            //++ pre-condition :: target file not exist
            var result = new ActionOutputParams();

            input.ActivityLog.GlobalHash = input.TaskProp.GlobalHash;
            input.ActivityLog.GlobalPHash = input.TaskProp.GlobalPHash;

            if (!input.IsTargetExist)
            {
                if (input.TargetMetadata == null)
                {
                    ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-no-target-or-metadata"));
                    result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                    return result;
                }

                // The record is removed only when it belongs to the deleted item; a record with
                // another GlobalId stays, and the task ends either way.
                if (input.TargetMetadata.GlobalId == input.TaskProp.GlobalId)
                {
                    ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-no-target-but-metadata"));
                    input.TargetMetadata.RemoveFromRepo(input.MetadataRepoId, () => { });
                }

                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            //++ pre-condition :: invalid metadata
            if (input.TargetMetadata == null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-no-metadata"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            //++ pre-condition :: metadata already superceded with a latered create/update
            // Note that the gid is just a random number associated with metadata, and applications
            // should take priority of this field somehow. Unlike global-id, local-id is singleton
            // increamentally associated with SQlite ROWID, which is used as a secondary field!
            // dbID, gid, and id are three unrelated IDs of file/folder

            if (input.TargetMetadata.GlobalId != input.TaskProp.GlobalId)
            {
                // Different GlobalIds mean the name now belongs to another server item, so the
                // local file is not deleted for this event.
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-conflict-metadata-on-rm"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            if (input.TargetMetadata.FileContentChanged(input.TargetTimeStamp, input.TargetMD5))
            {
                // Leave it to a subsequent file-creation
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-target-local-change"));
                input.TargetMetadata.RemoveFromRepo(input.MetadataRepoId, () => { });
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }
            #endregion

            #region directory resolution
            ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-remove-file"));
            _sessionContext.InstanceContext.SyncActivityService.Enqueue(input.ActivityLog);
            // DeleteFile returning false retries the task as Unknown; on success both counters
            // drop by one.
            if (_sessionContext.InstanceContext.SafeFileMethods.DeleteFile(input))
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                _sessionContext.SyncMetric.UpdateMetadataCounterBy(true, -1);
                _sessionContext.SyncMetric.UpdateLocalCounterBy(true, -1);
                ReportSuccess(input.ActivityLog, null, input.TargetMetadata.Size);
            }
            else
            {
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.Unknown);
            }
            #endregion
            return result;
        }

        /// <summary>
        /// Total bytes of all files under the folder, recursing into every subfolder. It throws as
        /// DirectoryInfo.GetFiles does when the folder is missing or unreadable.
        /// </summary>
        public static long GetDirectorySize(string parentDirectory)
        {
            return new DirectoryInfo(parentDirectory).GetFiles("*.*",
                SearchOption.AllDirectories).Sum(file => file.Length);
        }

        /// <summary>
        /// Folder counterpart of ActionOnFileDeletedOnServer, with the same record checks but no
        /// local-change test. A tracked folder with a matching id is handed to DeleteDirectory, and
        /// the counters are then recomputed by rescanning, as in the local folder deletion.
        /// </summary>
        private ActionOutputParams ActionOnDirDeletedOnServer(ActionInputParams input)
        {
            #region directory resolution
            var result = new ActionOutputParams();

            input.ActivityLog.GlobalHash = input.TaskProp.GlobalHash;
            input.ActivityLog.GlobalPHash = input.TaskProp.GlobalPHash;

            //++ pre-condition :: target dir not exist
            if (!input.IsTargetExist)
            {
                if (input.TargetMetadata == null)
                {
                    ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-no-target-or-metadata"));
                    result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                    return result;
                }

                if (input.TargetMetadata.GlobalId == input.TaskProp.GlobalId)
                {
                    ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-no-target-but-metadata"));
                    input.TargetMetadata.RemoveFromRepo(input.MetadataRepoId, () => { });
                }

                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            //++ pre-condition :: invalid metadata
            if (input.TargetMetadata == null)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-no-metadata"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }

            //++ pre-condition :: metadata already superceded with a latered create/update
            // Note that the gid is just a random number associated with metadata, and applications
            // should take priority of this field somehow. Unlike global-id, local-id is singleton
            // increamentally associated with SQlite ROWID, which is used as a secondary field!
            // dbID, gid, and id are three unrelated IDs of file/folder

            if (input.TargetMetadata.GlobalId != input.TaskProp.GlobalId)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-resolve-conflict-metadata-on-rm"));
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);
                return result;
            }
            #endregion

            #region directory resolution
            ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format(ApplyRulePattern, "server-delete-dir"));
            _sessionContext.InstanceContext.SyncActivityService.Enqueue(input.ActivityLog);

            if (_sessionContext.InstanceContext.SafeFileMethods.DeleteDirectory(input))
            {
                result.SetProcessingResult(TaskProcessingNextStep.PurgeTask);

                var totalFiles = 1;
                var totalDirs = 0;
                long totalSize = 0;
                DirAndFileCounter.Scan(_sessionContext.FileSystemContext.UserCylenoRootFolder, ref totalFiles, ref totalDirs, ref totalSize);
                _sessionContext.SyncMetric.UpdateLocalCounters(totalDirs, totalFiles);
                _sessionContext.SyncMetric.UpdateLocalUsage(totalSize);
                
                totalFiles = 1;
                totalDirs = 0;
                _sessionContext.InstanceContext.LocalFileSystemScanner.ScanMetadata(
                    _sessionContext.LifeTimeContext.RootMetadata, ref totalFiles,
                    ref totalDirs);
                _sessionContext.SyncMetric.UpdateMetadataCounters(totalDirs,
                    totalFiles);
                ReportSuccess(input.ActivityLog);
            }
            else
            {
                result.SetProcessingResult(TaskProcessingNextStep.ScheduleAgain, ScheduleTask.ErrorCode.Unknown);
            }
            #endregion
            return result;
        }
        #endregion        

        /// <summary>
        /// Called from the base constructor, so an override runs before the derived constructor's
        /// body. It can rely on _sessionContext and scheduleTaskQueue, which are assigned just
        /// before the call.
        /// </summary>
        protected abstract void PostCtor();

        public ScheduleTaskConsumer(UserSessionContext sessionContext)
        {
            this.scheduleTaskQueue = new ScheduleTaskQueue();
            this._sessionContext = sessionContext;
            this.PostCtor();
        }

        /// <summary>
        /// Adds to the in-memory queue only; the task reaches a handler when StartWorkLoop takes
        /// it.
        /// </summary>
        public void Enqueue(ScheduleTask task)
        {
            scheduleTaskQueue.Enqueue(task);
        }

        /// <summary>
        /// Drops queued tasks from memory without touching the stored working or pending task
        /// records.
        /// </summary>
        public void Clear()
        {
            this.scheduleTaskQueue.Impl.Clear();
        }

        /// <summary>
        /// Counts only tasks still waiting. A task already taken by StartWorkLoop is no longer
        /// counted while DoWork runs, so true does not mean nothing is in progress.
        /// </summary>
        public virtual bool IsIdle
        {
            get { return this.scheduleTaskQueue.Impl.Count == 0; }
        }

        /// <summary>
        /// Handles one task at a time on the calling thread until the consuming enumeration ends or
        /// the session is being killed. Before each task it publishes a syncing state with the
        /// remaining counts. After the task, if the session has no pending tasks, it publishes an
        /// active state with the total and sets LoadTaskEvent.
        /// </summary>
        public void StartWorkLoop()
        {
            foreach (var task in scheduleTaskQueue.Impl.GetConsumingEnumerable())
            {
                // The check comes after a task was taken from the queue, so that task is left
                // unhandled when the loop exits.
                if (_sessionContext.IsKilling)
                {
                    return;
                }

                var pending = _sessionContext.SyncMetric.CalculateRemainings();
                WorkContext.AppStatusService.Enqueue(AppStateFactory.CreateSyncingState(pending.Item2, pending.Item1));

                DoWork(task);

                if (_sessionContext.HasNoPendingTasks())
                {
                    int totalItems = _sessionContext.SyncMetric.CaculateTotal();
                    WorkContext.AppStatusService.Enqueue(AppStateFactory.CreateActiveState(totalItems));

                    _sessionContext.LoadTaskEvent.Set();
                }
            }
        }

        /// <summary>
        /// Wraps HandleEvents in an AnalysisReporter record for the task's UId, created before and
        /// flushed after, so the columns printed in HandleEvents land in one record.
        /// </summary>
        public virtual void DoWork(ScheduleTask task)
        {
            ZeroPenaltyLogger.ZPDebug(this._logger, () => String.Format("Start to dispatch a task {0}", task.UId));

            AnalysisReporter.Create(task.Properties.UId);
            this.HandleEvents(task);
            AnalysisReporter.Flush(task.Properties.UId);
        }

        /// <summary>
        /// Routes by state and folder flag: renames go to the two-path handlers and the other
        /// listed states to the single-path ones. A state outside the listed ones leaves result at
        /// NeverToBeReached, so the finally block changes nothing in the store. The method returns
        /// true in every case.
        /// </summary>
        protected bool HandleEvents(ScheduleTask task)
        {
            TaskProperty taskProp = task.Properties;

            TaskProcessingNextStep result = TaskProcessingNextStep.NeverToBeReached;

            AnalysisReporter.Print(task.Properties.UId, AnalysisReporter.Column.Action, task.Properties.State.ToString());
            AnalysisReporter.Print(task.Properties.UId, AnalysisReporter.Column.Name, task.Properties.Name);
            AnalysisReporter.Print(task.Properties.UId, AnalysisReporter.Column.IsFolder, task.Properties.IsFolder.ToString());
            AnalysisReporter.Print(task.Properties.UId, AnalysisReporter.Column.StartTime, DateTime.Now.Ticks.ToString());
            try
            {
                switch (taskProp.State)
                {
                    case ObjectState.LocallyModified:
                    case ObjectState.LocallyAdded:
                    case ObjectState.LocallyDeleted:
                    case ObjectState.RemotelyAdded:
                    case ObjectState.RemotelyDeleted:
                    case ObjectState.LocallyFreedup:
                    {
                        if (taskProp.IsFolder)
                        {
                            result = HandleTaskOnSingleDirectory(task);
                        }
                        else
                        {
                            result = HandleTaskOnSingleFile(task);
                        }
                    }
                        break;

                    case ObjectState.LocallyRenamed:
                        {
                            if (taskProp.IsFolder)
                            {
                                result = HandleTaskOnTwoDirectories(task);
                            }
                            else
                            {
                                result = HandleTaskOnTwoFiles(task);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failure, such as an IO or network error, is logged and the task is tried again.
                _logger.Error(ex);
                result = TaskProcessingNextStep.ScheduleAgain;
            }
            finally
            {
                // Every path through the try ends here, including the retry set by the catch.
                // This switch is the one place where a task's result turns into a change in the
                // task store.
                switch (result)
                {
                    case TaskProcessingNextStep.RescueLocalRenameAsAdd:
                    case TaskProcessingNextStep.CreateLocalAdd:
                        {
                            // The replacement add task is built from the same name, path and
                            // folder flag; the goto then purges the original task.
                            var createOneAtLocal = new ScheduleTask(PropertyFactory.MakeLocallyAddedEventProp(taskProp.Name, taskProp.Path, taskProp.IsFolder));
                            createOneAtLocal.AddScheduleTask(_sessionContext.FileSystemContext);
                        } goto case TaskProcessingNextStep.PurgeTask;

                    case TaskProcessingNextStep.ScheduleAgain:
                        {
                            // The task is written to the pending store before it leaves the
                            // working store, so it stays recorded in at least one of them if the
                            // second step throws.
                            var repo = RepositoryTableFactory.CreateOrGetScheduleTaskTable();
                            repo.InsertScheduleTask(_sessionContext.FileSystemContext.UserPendingTaskFileFullPath, task);
                            repo.DeleteScheduleTask(_sessionContext.FileSystemContext.WorkingTaskFileFullPath, task);
                        }
                        break;

                    case TaskProcessingNextStep.PurgeTask:
                        {
                            task.DeleteScheduleTask(_sessionContext.FileSystemContext);
                        }
                        break;
                }
                AnalysisReporter.Print(task.Properties.UId, AnalysisReporter.Column.EndTime, DateTime.Now.Ticks.ToString());
                // Cleared last, after the store change and the end time are written, whatever the
                // result was.
                task.IsBeingProcessed = false;
            }
            return true;
        }
    }
}
