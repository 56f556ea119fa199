/*
 * Turns local file operations into server calls through the session client and records the results
 * in the local metadata repository. It also pulls server changes down, either by a full paged
 * listing or by a revision-based diff poll. The upload methods each end in one FileApi call. A
 * transport exception maps to InvokeApiFailure, and a rejection maps to WillNeverGoThrough or a
 * ParseError result; on success the SyncMetadata record under the given repo id is rewritten. The
 * download methods schedule remote tasks or apply change models, and raise
 * InstanceContext.ServerRevision only after a whole pass succeeds. All state is reached through
 * the one UserSessionContext given to the constructor.
 */
using CyleNo.Connector.Model;
using CyleNo.Connector.Response;
using CyleNo.Runtime.Interfaces.Responses;
using CyleNo.SDK;
using CyleNo.SDK.Interfaces.Response;
using CyleNo.SDK.Interfaces.Models;
using CyleNo.WinApp.BLL.BLLSetting;
using CyleNo.WinApp.BLL.Extensions;
using CyleNo.WinApp.BLL.Notification;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;
using CyleNo.WinApp.BLL.Utilities;
using CyleNo.WinApp.BLL.Persistent;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CyleNo.Runtime.Interfaces;

namespace CyleNo.WinApp.BLL.Operations
{
    using Notification = CyleNo.WinApp.BLL.Notification.Notification;

    public class Commands
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(Commands));

        /// <summary>
        /// Upper bound on page passes in DownloadEntireSystemHelper; the counter is checked after
        /// each page, so the loop stops once more than this many pages have been fetched.
        /// </summary>
        private const int _maxLoopTimes = 1000;
        /// <summary>
        /// A poll that deletes more than this many items and adds none raises a warning
        /// notification; exactly 10 deletions does not.
        /// </summary>
        private const int _deletedItemThreshold = 10;

        /// <summary>
        /// Single source of the server client, file-system context, instance revisions, metrics and
        /// polling controller used by every method here.
        /// </summary>
        private readonly UserSessionContext _sessionContext;

        public Commands(UserSessionContext sessionContext)
        {
            _sessionContext = sessionContext;
        }

        public CommandResponse SyncRmOpToServer(LocalTaskProperty taskProp, SyncMetadata metadata,
            string metadataRepoId, string targetFullPath)
        {
            // The server object is addressed by its GlobalHash, not by path, so the local record
            // must still hold the hash the server knows.
            var deleteResponse = _sessionContext.Client.FileApi.Remove(metadata.GlobalHash);

            if (deleteResponse.AnyExceptionOnAPICall)
                return CommandResponse.InvokeApiFailure;

            // Local cleanup runs only after the server confirms the removal, so a failed call
            // leaves the local record intact for a retry.
            if (deleteResponse.Ok)
            {
                var wellDefPath = new WellDefPath(_sessionContext.FileSystemContext);

                // The directory to remove is built from the parent of metadataRepoId plus the
                // item's name.
                var destPath = wellDefPath.GetFullPath(WellDefPath.GetParentFullPath(metadataRepoId), metadata.Name);

                // Directory.Exists is false for a plain file, so only a directory at that path is
                // removed, recursively with everything under it.
                if (Directory.Exists(destPath))
                    Directory.Delete(destPath, true);

                // Dropping the record last keeps it available if the directory deletion above
                // throws.
                metadata.RemoveFromRepo(metadataRepoId, () => { });

                deleteResponse.GetData();

                ZeroPenaltyLogger.ZPDebug(_logger, () => "Success");

                return CommandResponse.Success;
            }

            // A server-side rejection, as opposed to a transport exception, is logged and reported
            // as WillNeverGoThrough.
            ZeroPenaltyLogger.PrettyError(_logger, "Fail to delete a file/dir",
                () => new TupleList<string, object>
                {
                    { "name", taskProp.Name },
                    { "error", deleteResponse.GetError().PrettyPrint() }
                });

            return CommandResponse.WillNeverGoThrough;
        }

        public void DownloadEntireSystem(BackgroundWorker worker = null)
        {
            // Starts at 0 so the helper fills it from the first page it receives.
            long overallRevision = 0;
            DownloadEntireSystemHelper(worker, _sessionContext.LifeTimeContext.RootMetadata, true,
                ref overallRevision);
            // ServerRevision only moves forward; a full listing that reports an older revision
            // leaves it as it is.
            if (overallRevision > _sessionContext.InstanceContext.ServerRevision)
                _sessionContext.InstanceContext.ServerRevision = overallRevision;
        }

        /// <summary>
        /// Pages through the server children of one directory and compares them with the local
        /// metadata records for that directory. Missing or changed children become add tasks, and
        /// local records absent from the server become delete tasks. The delete pass runs only if
        /// every page was read without error or cancellation.
        /// </summary>
        internal void DownloadEntireSystemHelper(BackgroundWorker worker, SyncMetadata dirMetadata,
            bool checkTaskRedundancy, ref long revision)
        {
            var lastGlobalSortKeyReceivedOnPrevPage = string.Empty;
            var lastGlobalSortKeyReceivedOnCurrPage = string.Empty;
            var currentPageNum = 0;
            var pageSize = 100;
            var downloadedFileNum = 0;
            var liveContentOnServer = new SortedSet<long>();
            var allIsOk = true;
            var communicationFailCounter = 0;

            // Local records for this directory, with their runtime path set below so later
            // comparisons see full paths.
            var localMetadataDb = RepositoryTableFactory.CreateOrGetObjectRepositoryTable();
            var repoId = _sessionContext.FileSystemContext.GetSelfMetadataRepoId(dirMetadata.Path, dirMetadata.Name);
            var repositedMetadata = localMetadataDb.LoadObjectProperties<SyncMetadata>(repoId);
            var dirMgntObjPath = WellDefPath.NormalizeRelativePath(dirMetadata.Path + Path.DirectorySeparatorChar + dirMetadata.Name);
            // Pending remote tasks are loaded once, before paging, and are used to avoid
            // scheduling a duplicate RemotelyAdded or RemotelyDeleted task.
            var remoteTaskPropertiesDb = localMetadataDb.LoadObjectProperties<ObjectProperties>(_sessionContext.FileSystemContext.UserRemoteTaskPropertiesFileFullPath);
            foreach (var metadata in repositedMetadata)
            {
                metadata.SetRuntimePath(dirMgntObjPath);
            }

            while (true)
            {
                // Cancellation marks the pass as incomplete, which also suppresses the deletion
                // pass at the end.
                if (worker != null && worker.CancellationPending)
                {
                    allIsOk = false;
                    break;
                }

                var scrapeResult = new Tuple<int, int, long, bool>(0, 0, 0, false);
                // scrapeResult carries back the current page number, the child count, the server
                // revision and a last-page flag, in Item1 to Item4.
                var listChildrenResponse = _sessionContext.Client.FileApi.ListFiles(dirMetadata.GlobalHash, 1, 0, currentPageNum,
                    pageSize, lastGlobalSortKeyReceivedOnPrevPage, lastGlobalSortKeyReceivedOnCurrPage, out scrapeResult);

                if (listChildrenResponse.AnyExceptionOnAPICall)
                {
                    allIsOk = false;
                    break;
                }

                if (listChildrenResponse.HasLogicError)
                {
                    allIsOk = false;
                    ZeroPenaltyLogger.PrettyError(_logger, "listFiles",
                        () => new TupleList<string, object>
                        {
                            { "error", listChildrenResponse.GetError().PrettyPrint() }
                        });
                    break;
                }

                currentPageNum = scrapeResult.Item1; //We need to know which page we are on
                var childrenNum = scrapeResult.Item2;
                // Progress counting restarts on every page.
                downloadedFileNum = 0;
                // A negative child count is treated as a failed listing.
                if (childrenNum < 0)
                {
                    allIsOk = false;
                    break;
                }

                // A zero count ends paging successfully, so the deletion pass below treats any
                // local record not seen on earlier pages as removed on the server.
                if (childrenNum == 0)
                {
                    if (worker != null)
                    {
                        worker.ReportProgress(100);
                    }
                    break;
                }

                // Only the first page's revision is kept; later pages do not overwrite it.
                if (revision == 0)
                {
                    revision = scrapeResult.Item3;
                }

                foreach (var childModel in listChildrenResponse.GetData())
                {
                    try
                    {
                        if (childModel.IsValidAddModel())
                        {
                            var isFile = childModel is FileModel;

                            // Every valid child is recorded by Id whether or not a task is
                            // scheduled, so the deletion pass never removes something the server
                            // still lists.
                            liveContentOnServer.Add(childModel.Id);

                            // When checkTaskRedundancy is set, a child that already has a pending
                            // RemotelyAdded task with the same hash gets no second task.
                            if (!checkTaskRedundancy || !remoteTaskPropertiesDb
                                .Any(w => w.IsEqualToRemoteProperties(childModel.Hash,
                                    ObjectState.RemotelyAdded, !isFile)))
                            {
                                // Local records are matched to server children by GlobalHash.
                                var repo = repositedMetadata.FirstOrDefault(x => x.GlobalHash == childModel.Hash);
                                // A child with no local record gets an add task.
                                if (repo == null)
                                {
                                    new ScheduleTask(childModel.MakeProperties(_sessionContext.FileSystemContext)).AddScheduleTask(_sessionContext.FileSystemContext);
                                }
                                else if (isFile && ((childModel as FileModel).ContentId != repo.BlobId))
                                {
                                    new ScheduleTask(childModel.MakeProperties(_sessionContext.FileSystemContext)).AddScheduleTask(_sessionContext.FileSystemContext);
                                }
                            }
                        }
                        if (worker != null)
                        {
                            // Integer percentage within the current page; for example, with
                            // childrenNum 40, the 10th child gives 10 * 100 / 40 = 25.
                            var progress = (downloadedFileNum += 1) * 100 / childrenNum;
                            worker.ReportProgress(progress);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception on one child stops the whole listing and, through allIsOk,
                        // also cancels the deletion pass.
                        allIsOk = false;
                        _logger.Error(e);
                    }

                    if (!allIsOk) break;
                }

                if (!allIsOk) break;

                // Signals LoadTaskEvent after each fully handled page, before the next page is
                // requested.
                _sessionContext.LoadTaskEvent.Set();

                // Item4 set means the server reported the last page.
                if (scrapeResult.Item4 == true) break;

                // The counter increases on every completed page, not only on failures, so a
                // listing longer than _maxLoopTimes pages ends here as a failure.
                if (communicationFailCounter++ > _maxLoopTimes)
                {
                    allIsOk = false;
                    ZeroPenaltyLogger.ZPError(_logger, () => "A potential infinite loop during downloading the content from the server.");
                    break;
                }
            }

            // An incomplete listing must not be used to infer deletions.
            if (!allIsOk) return;

            // Local records compare their GlobalId against the Ids collected from the server; each
            // one not seen gets a RemotelyDeleted task unless one is already pending.
            foreach (var repositedItem in repositedMetadata.Where(x => !liveContentOnServer.Contains(x.GlobalId)))
            {
                if (!remoteTaskPropertiesDb
                    .Any(w => w.IsEqualToRemoteProperties(repositedItem.GlobalHash,
                        ObjectState.RemotelyDeleted, repositedItem.IsFolder)))
                {
                    // isAdded false makes this a delete task; the parent path comes from the
                    // directory being listed.
                    new ScheduleTask(new RemoteTaskProperty(repositedItem.GlobalId, repositedItem.GlobalHash, repositedItem.GlobalPId, repositedItem.GlobalPHash,
                        repositedItem.Name,
                        dirMetadata.PathAndName,
                        repositedItem.Size, repositedItem.IsFolder, repositedItem.BlobId, repositedItem.Revision, isAdded: false, isShared: repositedItem.IsSharedViaSharelink))
                        .AddScheduleTask(_sessionContext.FileSystemContext);
                }
            }
        }

        /// <summary>
        /// Polls the server for changes since LocalRevision. On the same pass it refreshes group
        /// membership, plan name and capacity, usage counters and the sharelink and group
        /// revisions. It then applies deletions before additions and adjusts the polling speed.
        /// </summary>
        public void DownloadDiff(BackgroundWorker worker = null)
        {
            // The sync call is made first, but its errors are checked only after the group and
            // profile updates, so those updates run even when the poll itself failed.
            var syncResult = _sessionContext.Client.FileApi.Sync(_sessionContext.LifeTimeContext.RootMetadata.GlobalHash,
                _sessionContext.InstanceContext.LocalRevision, _sessionContext.InstanceContext.SharelinkRevision);

            var locaSharelinkCorrectionRevision = _sessionContext.InstanceContext.SharelinkRevision;
            var locaGroupCorrectionRevision = _sessionContext.InstanceContext.GroupRevision;

            //synchronize group info
            string error;
            // A null response is only logged; GetGroupDifference still receives it.
            var groupResponse = _sessionContext.Client.GroupApi.ListGroups(out error);
            var groupMembershipRecord = _sessionContext.FileSystemContext.GroupMetadata;

            if (groupResponse == null)
                ZeroPenaltyLogger.ZPDebug(_logger, () => "Communication error when getting group info:" + error);

            //(NewGroupMembership, LeavingGroups)
            var GroupMembershipDifference = _sessionContext.FileSystemContext.GetGroupDifference(groupResponse);

            // The joined-group notice names the last entry of GroupMetadata after the additions,
            // so when several groups are joined at once only one name is shown.
            if (GroupMembershipDifference.Item1.Count() > 0)
            {
                foreach (var groupItem in GroupMembershipDifference.Item1)
                {
                    _sessionContext.FileSystemContext.AddGroupMetaData(groupItem);
                }

                string latestGroupName = _sessionContext.FileSystemContext.GroupMetadata.LastOrDefault().Name;
                WorkContext.NotificationService.Enqueue(new Notification("You have joined group " + latestGroupName,
                                        NotificationEnum.Warning));
            }

            // The notice names only the first group left; all of them are removed.
            if (GroupMembershipDifference.Item2.Count() > 0)
            {
                WorkContext.NotificationService.Enqueue(new Notification("You have left group " + GroupMembershipDifference.Item2.FirstOrDefault().Name,
                                        NotificationEnum.Warning));
                // Iterates a copy taken with ToList, so removals during the loop do not affect the
                // sequence being walked.
                foreach (var groupItem in GroupMembershipDifference.Item2.ToList())
                {
                    _sessionContext.FileSystemContext.RemoveGroupMetaData(groupItem.Id);
                }
            }

            var oldUserPlanName = _sessionContext.InstanceContext.planName;
            string profileError = null;
            IDictionary<string, string> baseProfile = _sessionContext.Client.CustomerApi.GetUserProfileWithStorageUsage(out profileError);
            IDictionary<string, string> extendedProfile = _sessionContext.Client.CustomerApi.GetExtendedUserProfile(ref profileError);

            // The plan is compared only when both profile calls returned data; otherwise plan name
            // and capacity stay as they are.
            if (null != baseProfile && null != extendedProfile)
            {
                string userPlanName = extendedProfile["plan"];
                if (!userPlanName.Equals(oldUserPlanName))
                {
                    WorkContext.NotificationService.Enqueue(new Notification("User plan has been updated to " + userPlanName,
                                            NotificationEnum.Warning));
                    //update planname
                    _sessionContext.InstanceContext.planName = userPlanName;

                    try
                    {
                        // capacityInGig is scaled by 1024; for example, "5" becomes 5120.
                        long planCapacity = Convert.ToInt64(baseProfile["capacityInGig"]) * 1024;
                        this._sessionContext.SyncMetric.PlanCapacity = planCapacity;
                    }
                    catch(Exception)
                    {
                        ZeroPenaltyLogger.ZPDebug(_logger, () => "Communication error when getting user's plan.");
                    }
                }
            }

            ZeroPenaltyLogger.ZPDebug(_logger,
                () => $"Poll from revision {_sessionContext.InstanceContext.ServerRevision.ToString()}.");

            if (syncResult.AnyExceptionOnAPICall)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => "Communication error.");
                return;
            }

            if (syncResult.HasLogicError)
            {
                ZeroPenaltyLogger.ZPDebug(_logger, () => "Poll error.");
                return;
            }

            var added = syncResult.GetAdded();
            var deleted = syncResult.GetDeleted();
            var revisionFromServer = syncResult.RevisionID;

            // Sharelink and group revisions only move forward, and they are updated even when the
            // poll turns out to carry no changes.
            var peerSharelinkRevistion = syncResult.SharelinkRevisionID;
            if (peerSharelinkRevistion > _sessionContext.InstanceContext.SharelinkRevision)
                _sessionContext.InstanceContext.SharelinkRevision = peerSharelinkRevistion;

            var peerGroupRevision = syncResult.GlobalGroupRevisionID;
            if (peerGroupRevision > _sessionContext.InstanceContext.GroupRevision)
                _sessionContext.InstanceContext.GroupRevision = peerGroupRevision;

            var addedTotal = added.Count();
            var deletedTotal = deleted.Count();
            var sharelinkTotal = syncResult.GetUpdatedSharelink().Count();
            // total also counts updated sharelinks, which the loops below do not walk, so it is
            // the divisor for progress across both loops.
            var total = addedTotal + deletedTotal + sharelinkTotal;

            // Counters and usage are refreshed on every successful poll, including one with no
            // changes.
            UpdateLocalMetrics(syncResult);

            _logger.Info($"Polled to revision {revisionFromServer.ToString()}, {addedTotal.ToString()} added and {deletedTotal.ToString()} deleted.");

            // With nothing changed, the poll wait grows by one step and the server revision is
            // left as it is.
            if (total == 0)
            {
                // With nothing changed, the poll wait grows by one step and the server revision is
                // left as it is.
                _sessionContext.PollingBehaviorController.UpdateSpeedBy(increase: true, step: 1);
                return;
            }
            // A server revision not ahead of LocalRevision means the changes are not newer, so
            // nothing is applied and the polling speed is left unchanged.
            if (revisionFromServer <= _sessionContext.InstanceContext.LocalRevision)
                return;

            // deletion first
            int loopCounter = 0;
            bool allIsOk = true;

            foreach (var modelItem in deleted)
            {
                if (!modelItem.IsValidDeleteModel()) continue;
                // With KeepServerDeletedItem set, server deletions are never applied locally and
                // add no progress.
                if (BLLSettings.KeepServerDeletedItem == true) continue;

                // A false result from ApplyNotification stops the loop and blocks the
                // ServerRevision update below.
                allIsOk = modelItem.ApplyNotification(_sessionContext.FileSystemContext, isAdded: false);
                if (!allIsOk) break;

                if (worker != null && worker.CancellationPending)
                {
                    allIsOk = false;
                    break;
                }
                if (worker != null)
                {
                    // For example, with 3 deletions, 2 additions and no sharelinks, total is 5,
                    // and the 4th applied item reports 4 * 100 / 5 = 80.
                    var progress = (loopCounter += 1) * 100 / total;
                    worker.ReportProgress(progress);
                }
            }

            // The additions loop runs even after a failed deletion loop, and it overwrites allIsOk
            // with its own results.
            foreach (var modelItem in added)
            {
                if (!modelItem.IsValidAddModel()) continue;

                allIsOk = modelItem.ApplyNotification(_sessionContext.FileSystemContext, isAdded: true);
                if (!allIsOk) break;

                if (worker != null && worker.CancellationPending)
                {
                    allIsOk = false;
                    break;
                }
                if (worker != null)
                {
                    var progress = (loopCounter += 1) * 100 / total;
                    worker.ReportProgress(progress);
                }
            }

            // The count includes invalid or skipped deletions, so 11 deleted models and no
            // additions warns even if none were applied.
            if ((deleted.Count() > _deletedItemThreshold) && (added.Count() == 0))
            {
                WorkContext.NotificationService.Enqueue(new Notification("More than " + _deletedItemThreshold + " items were deleted on CyleNo",
                                      NotificationEnum.Warning));
            }

            //no deletion, only one file rename at a time.
            if (allIsOk && (deleted.Count() == 1) && (added.Count() == 1)
                && (revisionFromServer == (_sessionContext.InstanceContext.ServerRevision + 1))
                && (added.FirstOrDefault().Size == deleted.FirstOrDefault().Size))
            {
                WorkContext.NotificationService.Enqueue(new Notification(deleted.FirstOrDefault().Name + " has been renamed on CyleNo",
                                      NotificationEnum.Warning));
            }

            if (!allIsOk)
            {
                /* The download is incomplete. We leave this function and 
                 * wait for next opportunity of applying remote change.
                 * However, we still have persisted data from last execution, so
                 * the records are still intact
                 */
            }
            else if (revisionFromServer > _sessionContext.InstanceContext.ServerRevision)
            {
                _sessionContext.InstanceContext.ServerRevision = revisionFromServer;
            }

            // Speeds polling up after a poll that carried changes.
            _sessionContext.PollingBehaviorController.UpdateSpeedBy(increase: false, step: 5);
        }

        /// <summary>
        /// SnapshotUsage is reduced to whole megabytes by integer division; for example, 3,145,728
        /// bytes gives 3 and 1,048,575 gives 0. Only the second argument of UpdateUsage is
        /// supplied.
        /// </summary>
        private void UpdateLocalMetrics(IGetChangeResponse<ObjectModel> syncResult)
        {
            _sessionContext.SyncMetric.UpdateSeverCounters(syncResult.FileCount, syncResult.FolderCount);

            const int MB = 1024 * 1024;
            long usage = syncResult.SnapshotUsage / MB;
            _sessionContext.SyncMetric.UpdateUsage(null, usage);
        }

        /// <summary>
        /// Renames on the server by hash, then replaces the local record under the same repo id
        /// with one built from the server response. The original MD5 and the current local file
        /// timestamp are carried over, since a rename leaves the content unchanged.
        /// </summary>
        public CommandResponse SyncFileRenameOpToServer(LocalTaskProperty taskProp, SyncMetadata originalMetadata,
            string metadataRepoId, string targetFullPath, out RemoteTaskProperty outputTaskProperty)
        {
            var response = _sessionContext.Client.FileApi.Rename(taskProp.Name, originalMetadata.GlobalHash);

            if (response.AnyExceptionOnAPICall)
            {
                outputTaskProperty = null;
                return CommandResponse.InvokeApiFailure;
            }
            if (response.Ok)
            {
                // The old record is removed before the new one is added under the same
                // metadataRepoId.
                originalMetadata.RemoveFromRepo(metadataRepoId, () => { });

                var localtime = targetFullPath.RetrieveFileTimeStamp();
                var responsedBlob = response.GetData();
                var remoteTaskProp = responsedBlob.MakeProperties(_sessionContext.FileSystemContext);
                new SyncMetadata(remoteTaskProp, 0, null, null, originalMetadata.MD5, localtime, 0, responsedBlob.Revision).AddIntoRepo(metadataRepoId, () => { });
                // Feeds the revision from the response into MaybeUpdateRevisions.
                _sessionContext.InstanceContext.MaybeUpdateRevisions(responsedBlob.Revision);

                ZeroPenaltyLogger.ZPDebug(_logger, () => "Success");

                outputTaskProperty = remoteTaskProp;
                return CommandResponse.Success;
            }


            ZeroPenaltyLogger.PrettyError(_logger, "Fail to rename a file",
                () => new TupleList<string, object>
                {
                    { "name", taskProp.Name },
                    { "error", response.GetError().PrettyPrint() }
                });

            outputTaskProperty = null;
            return CommandResponse.WillNeverGoThrough;
        }

        /// <summary>
        /// The server and record steps match the file rename. In addition, the directory's own
        /// metadata repo directory is moved from its old name to its new one, so the records of its
        /// children follow it.
        /// </summary>
        public CommandResponse SyncDirRenameOpToServer(LocalTaskProperty taskProp, SyncMetadata originalMetadata, string metadataRepoId,
            string originalFullPath, string targetFullPath, out RemoteTaskProperty outputTaskProperty)
        {
            var response = _sessionContext.Client.FileApi.Rename(taskProp.Name, originalMetadata.GlobalHash);

            if (response.AnyExceptionOnAPICall)
            {
                outputTaskProperty = null;
                return CommandResponse.InvokeApiFailure;
            }
            if (response.Ok)
            {
                originalMetadata.RemoveFromRepo(metadataRepoId, () => { });

                var responsedBlob = response.GetData();
                var remoteTaskProp = responsedBlob.MakeProperties(_sessionContext.FileSystemContext);
                // No MD5 or timestamp is stored for a directory record.
                var syncMetadata = new SyncMetadata(remoteTaskProp, 0, null, null, null, null, 0, responsedBlob.Revision);
                syncMetadata.AddIntoRepo(metadataRepoId, () => { });

                var originalRepoPath = _sessionContext.FileSystemContext
                    .GetSelfMetadataRepoDir(originalMetadata.Path, originalMetadata.Name);
                var targetRepoPath = _sessionContext.FileSystemContext
                    .GetSelfMetadataRepoDir(syncMetadata.Path, syncMetadata.Name);

                // The move is attempted only if the old repo directory exists; a directory with no
                // stored children has nothing to move.
                if (Directory.Exists(originalRepoPath))
                {
                    Directory.Move(originalRepoPath, targetRepoPath);
                }
                _sessionContext.InstanceContext.MaybeUpdateRevisions(responsedBlob.Revision);

                ZeroPenaltyLogger.ZPDebug(_logger, () => "Success");

                outputTaskProperty = remoteTaskProp;
                return CommandResponse.Success;
            }

            ZeroPenaltyLogger.PrettyError(_logger, "Fail to rename a dir",
                () => new TupleList<string, object>
                {
                    { "name", taskProp.Name },
                    { "error", response.GetError().PrettyPrint() }
                });

            outputTaskProperty = null;
            return CommandResponse.WillNeverGoThrough;
        }

        /// <summary>
        /// Returns the ShareLinkInfo for targetHash from the response's Details, or null after
        /// logging when the response is missing, failed or holds no entry for that hash.
        /// </summary>
        public ShareLinkInfo SyncCreateSharelinkToServer(string targetHash, byte permission, string password)
        {
            var response = _sessionContext.Client.SharelinkApi.CreateSharelink(targetHash, permission, password);
            if (response == null || response.HasFailure || response.Details[targetHash] == null)
            {
                ZeroPenaltyLogger.PrettyError(_logger, "Failed to create sharelink",
                    () => new TupleList<string, object>
                    {
                        { "target hash", targetHash },
                    });
                return null;
            }
            return response.Details[targetHash];
        }

        /// <summary>
        /// Returns false only when the response is missing or reports a failure.
        /// </summary>
        public bool SyncRemoveSharelinkToServer(string targetHash)
        {
            var response = _sessionContext.Client.SharelinkApi.RemoveSharelink(targetHash);
            
            if (response == null || response.HasFailure)
            {
                ZeroPenaltyLogger.PrettyError(_logger, "Failed to remove sharelink",
                    () => new TupleList<string, object>
                    {
                        { "target hash", targetHash },
                    });
                return false;
            }
            return true;
        }

        ////this function will be decomissioned
        [Obsolete]
        public ShareLinkInfo SyncUpdateSharelinkPermissionToServer(string targetHash, byte permission)
        {
            var response = _sessionContext.Client.SharelinkApi.UpdateSharelinkPermission(targetHash, permission);
            if (response == null || response.HasFailure || response.Details[targetHash] == null)
            {
                ZeroPenaltyLogger.PrettyError(_logger, "Failed to update permission of sharelink",
                    () => new TupleList<string, object>
                    {
                        { "target hash", targetHash },
                    });
            }
            else
            {
                return response.Details[targetHash];
            }

            return null;
        }

        [Obsolete]
        public ShareLinkInfo SyncUpdateSharelinkPasswordToServer(string targetHash, string password)
        {
            var response = _sessionContext.Client.SharelinkApi.UpdateSharelinkAccessCode(targetHash, password);
            if (response == null || response.HasFailure || response.Details[targetHash] == null)
            {
                ZeroPenaltyLogger.PrettyError(_logger, "Failed to update password of sharelink",
                    () => new TupleList<string, object>
                    {
                        { "target hash", targetHash },
                    });
            }
            else
            {
                return response.Details[targetHash];
            }

            return null;
        }

        /// <summary>
        /// Sends permission and password in one call; failures are logged and yield null.
        /// </summary>
        public ShareLinkInfo SyncUpdateSharelinkToServer(string targetHash, byte permission, string password)
        {
            var response = _sessionContext.Client.SharelinkApi.UpdateSharelink(targetHash, permission, password);
            if (response == null || response.HasFailure || response.Details[targetHash] == null)
            {
                ZeroPenaltyLogger.PrettyError(_logger, "Failed to update sharelink",
                    () => new TupleList<string, object>
                    {
                        { "target hash", targetHash },
                    });
            }
            else
            {
                return response.Details[targetHash];
            }
            return null;
        }

        /// <summary>
        /// Delegates to MimeTypes.GetContentType on the file name.
        /// </summary>
        private string GetFileType(string fileName)
        {
            return MimeTypes.GetContentType(fileName);
        }

        [Obsolete("May not be used any more ...")]
        public CommandResponse SyncMkFileOpToServer(LocalTaskProperty taskProp, FileInfo info,
            string targetFullPath, string parentHash)
        {
            ErrorResponse error = null;
            string transferSuccessId;
            // The stream is disposed before the Encode call, whichever way the block is left.
            using (var fs = File.OpenRead(targetFullPath))
            {
                var postParams = new NameValueCollection();
                postParams.Add("objectContext", _sessionContext.LifeTimeContext.AccountGuid);
                postParams.Add("target", parentHash);
                var parameters = new[] {targetFullPath};

                var fileTransfer = new FileTransfer(info, fs, postParams, _sessionContext.Client.OAuth);
                fileTransfer.Start();

                transferSuccessId = fileTransfer.SuccessId;
                error = fileTransfer.Error;

                // A missing success id counts as failure even when no error object is set.
                if (string.IsNullOrEmpty(transferSuccessId) || (error != null))
                {
                    ZeroPenaltyLogger.PrettyError(_logger, "Fail to tansfer a file",
                        () => new TupleList<string, object>
                        {
                            { "name", taskProp.Name },
                            {"error", error != null ? error.Error : string.Empty }
                        });

                    return CommandResponse.InvokeApiFailure;
                }
            }

            var encodedResponse = _sessionContext.Client.FileApi.Encode(taskProp.Name, transferSuccessId, parentHash);

            if (encodedResponse.AnyExceptionOnAPICall)
            {
                ZeroPenaltyLogger.PrettyError(_logger, "Fail to encode a file",
                    () => new TupleList<string, object>
                    {
                        { "name", taskProp.Name },
                        { "error", "communication failure" }
                    });

                return CommandResponse.InvokeApiFailure;
            }

            if (encodedResponse.Ok)
            {
                // MD5 and timestamp are read from the local file after the upload, and stored with
                // the record under the repo id derived from taskProp.Path.
                var targetMD5 = targetFullPath.GenerateFileContentHash();
                var targetTimestamp = targetFullPath.RetrieveFileTimeStamp();
                var responsedBlob = encodedResponse.GetData();
                var remoteTaskProp = responsedBlob.MakeProperties(_sessionContext.FileSystemContext);
                var metadata = new SyncMetadata(remoteTaskProp, 0L, null, null, targetMD5, targetTimestamp, 0L, responsedBlob.Revision);
                var repoId = _sessionContext.FileSystemContext.GetMetadataRepoId(taskProp.Path);
                metadata.AddIntoRepo(repoId, () => { });
                _sessionContext.InstanceContext.MaybeUpdateRevisions(responsedBlob.Revision);

                ZeroPenaltyLogger.ZPDebug(_logger, () => "Success");

                return CommandResponse.Success;
            }

            ZeroPenaltyLogger.PrettyError(_logger, "Fail to encode a file",
                () => new TupleList<string, object>
                {
                    { "name", taskProp.Name },
                    { "error", encodedResponse.GetError() != null ? encodedResponse.GetError().PrettyPrint() : string.Empty }
                });

            return CommandResponse.WillNeverGoThrough;
        }

        /// <summary>
        /// Creates an empty file on the server without any content transfer, then records it
        /// locally with the caller's MD5 and timestamp.
        /// </summary>
        public CommandResponse SyncMkEmptyFileOpToServer(LocalTaskProperty taskProp, string parentHash,
            string targetFullPath, string targetMd5, DateTime targetTimeStamp)
        {
            var mkResponse = _sessionContext.Client.FileApi.MakeFile(parentHash, taskProp.Name);

            if (mkResponse.AnyExceptionOnAPICall)
                return CommandResponse.InvokeApiFailure;

            if (mkResponse.Ok)
            {
                var responsedBlob = mkResponse.GetData();
                var remoteTaskProp = responsedBlob.MakeProperties(_sessionContext.FileSystemContext);
                // Unlike the other record writes here, the server hash is also passed as the third
                // constructor argument.
                var metadata = new SyncMetadata(remoteTaskProp, 0, responsedBlob.Hash, null, targetMd5, targetTimeStamp, 0, responsedBlob.Revision);
                var repoId = _sessionContext.FileSystemContext.GetMetadataRepoId(taskProp.Path);
                metadata.AddIntoRepo(repoId, () => { });

                //Update local property and hash
                taskProp.GlobalHash = responsedBlob.Hash;
                taskProp.GlobalPHash = responsedBlob.ParentHash;
                _sessionContext.InstanceContext.MaybeUpdateRevisions(responsedBlob.Revision);

                ZeroPenaltyLogger.ZPDebug(_logger, () => "Success");

                return CommandResponse.Success;
            }

            ZeroPenaltyLogger.PrettyError(_logger, "Fail to Create a file",
                () => new TupleList<string, object>
                {
                    { "name", taskProp.Name }
                });

            // ParseError separates a name clash and a content-not-available case from other
            // rejections.
            return ParseError(mkResponse.GetError());
        }

        /// <summary>
        /// Creates the directory on the server, then records it locally with the caller's timestamp
        /// and no MD5. It stores the returned revision and copies the server hashes into taskProp.
        /// </summary>
        public CommandResponse SyncMkdirOpToServer(LocalTaskProperty taskProp, string parentHash, string targetFullPath,
            DateTime targetTimeStamp)
        {
            var response = _sessionContext.Client.FileApi.MakeDir(parentHash, taskProp.Name);

            if (response.AnyExceptionOnAPICall)
                return CommandResponse.InvokeApiFailure;

            if (response.Ok)
            {
                var responsedBlob = response.GetData();
                var remoteTaskProp = responsedBlob.MakeProperties(_sessionContext.FileSystemContext);
                var metadata = new SyncMetadata(remoteTaskProp, 0, null, null, null, targetTimeStamp, 0, responsedBlob.Revision);
                var repoId = _sessionContext.FileSystemContext.GetMetadataRepoId(taskProp.Path);
                metadata.AddIntoRepo(repoId, () => { });
                _sessionContext.InstanceContext.MaybeUpdateRevisions(responsedBlob.Revision);
                taskProp.GlobalHash = responsedBlob.Hash;
                taskProp.GlobalPHash = responsedBlob.ParentHash;

                ZeroPenaltyLogger.ZPDebug(_logger, () => "Success");

                return CommandResponse.Success;
            }

            // Unlike SyncMkEmptyFileOpToServer, the error detail is included in the log.
            ZeroPenaltyLogger.PrettyError(_logger, "Fail to create a dir",
                () => new TupleList<string, object>
                {
                    { "name", taskProp.Name },
                    { "error", response.GetError().PrettyPrint() }
                });

            return ParseError(response.GetError());
        }

        /// <summary>
        /// Uploads new content for an existing server file addressed by metadata.GlobalHash, then
        /// updates the existing local record in place rather than replacing it.
        /// </summary>
        public CommandResponse SyncNewFileContentToServer(LocalTaskProperty taskProp, SyncMetadata metadata,
            string metadataRepoId, string targetFullPath, FileInfo targetFileInfo, string targetContentMD5,
            DateTime targetTimeStamp)
        {
            string transferSuccessId;
            // Only non-empty files are transferred; a zero-length file goes straight to Edit.
            if (targetFileInfo.Length > 0)
            {
                using (var fs = File.OpenRead(targetFullPath))
                {
                    var postParams = new NameValueCollection();
                    postParams.Add("objectContext", _sessionContext.LifeTimeContext.AccountGuid.ToString());
                    postParams.Add("target", metadata.GlobalHash);

                    var parameters = new[] { targetFullPath };

                    var fileTransfer = new FileTransferV2(targetFileInfo, fs, postParams, _sessionContext.Client.OAuth);
                    fileTransfer.Start();

                    transferSuccessId = fileTransfer.SuccessId;
                    ErrorResponse transferError = fileTransfer.Error;

                    // As with the older upload, an empty success id is treated as a failure even
                    // with no error set.
                    if (string.IsNullOrEmpty(transferSuccessId) || (transferError != null))
                    {
                        ZeroPenaltyLogger.PrettyError(_logger, "Fail to transfer file",
                            () => new TupleList<string, object>
                            {
                                { "name", metadata.Name },
                                { "error", transferError != null? transferError.PrettyPrint() : string.Empty}
                            });

                        return CommandResponse.InvokeApiFailure;
                    }

                }
            }
            else
            {
                // "0" is passed to Edit as the transfer id for an empty file.
                transferSuccessId = "0";
            }

            // The edit call carries the local length, the transfer id and the target hash.
            var response = _sessionContext.Client.FileApi.Edit(targetFileInfo.Length, transferSuccessId, metadata.GlobalHash);

            if (response.AnyExceptionOnAPICall)
                return CommandResponse.InvokeApiFailure;

            if (response.Ok)
            {
                var newFileResult = response.GetData();
                // The record takes the new ContentId from the server together with the local
                // timestamp, MD5 and length, then is written back under the same repo id.
                metadata.Update(targetTimeStamp, newFileResult.ContentId, targetContentMD5, targetFileInfo.Length);
                metadata.UpdateInRepo(metadataRepoId, () => { });

                ZeroPenaltyLogger.ZPDebug(_logger, () => "Success");

                return CommandResponse.Success;
            }

            var error = response.GetError();
            ZeroPenaltyLogger.PrettyError(_logger, "Fail to upload a file",
                () => new TupleList<string, object>
                {
                    { "name", taskProp.Name },
                    { "error", error.PrettyPrint() }
                });

            return CommandResponse.WillNeverGoThrough;
        }

        /// <summary>
        /// The error text from the profile call is discarded; callers see only the dictionary.
        /// </summary>
        public IDictionary<string, string> GetPlanDetails()
        {
            string profileError = string.Empty;
            return _sessionContext.Client.CustomerApi.GetUserProfileWithStorageUsage(out profileError);
        }

        /// <summary>
        /// As with GetPlanDetails, any error text is dropped.
        /// </summary>
        public IDictionary<string, string> GetPlanExtension()
        {
            string profileError = string.Empty;
            return _sessionContext.Client.CustomerApi.GetExtendedUserProfile(ref profileError);
        }

        /// <summary>
        /// Maps a server rejection to a command result: a name already in use gives
        /// NameAlreadyInUse, unavailable file content gives MayGoThrough, and everything else gives
        /// WillNeverGoThrough.
        /// </summary>
        private static CommandResponse ParseError(ErrorResponse error)
        {
            if (error.IsNameAlreadyInUse())
                return CommandResponse.NameAlreadyInUse;
            if (error.IsFileContentNotAvailable())
                return CommandResponse.MayGoThrough;
            return CommandResponse.WillNeverGoThrough;
        }
    }
}
