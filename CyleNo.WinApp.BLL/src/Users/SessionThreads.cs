using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyleNo.WinApp.BLL.Integrity;
using CyleNo.WinApp.BLL.Utilities;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Persistent;


namespace CyleNo.WinApp.BLL.Users
{
    /// <summary>
    /// This class holds several kinds of threads; 
    /// (1) uploader (real upload data); 
    /// (2) downloader (real download data); 
    /// (3) normal protocol communications; 
    /// (4) Background poller - auto pull notifications if SignalR not working
    /// </summary>
    static class SessionThreads
    {
        private const int maxNumberOfTasks = 20;
        private static ILog _logger = LogManager.GetLogger(typeof (SessionThreads));
        private static DateTime _lastSanityCheckTime = DateTime.Now;
        private static Object _sanityLocker = new Object();


        #region Code for setting up threads

        /// <summary>
        /// Sets up the scheduler center thread
        /// </summary>
        /// <param name="input"></param>
        public static void CreateAndStartSchedulerCenter(UserSessionContext input)
        {
            // Each worker gets its own foreground thread that blocks in StartWorkLoop, so the
            // process stays alive until these loops return.
            Thread _center = new Thread((x) =>
                                            {
                                                var session = x as UserSessionContext;
                                                session.TaskSchedulingCenter.StartWorkLoop();
                                            });
            _center.Start(input);
        }

        /// <summary>
        /// Sets up a task delayer
        /// </summary>
        /// <param name="input"></param>
        public static void CreateAndStartTaskDelayWorker(UserSessionContext input)
        {
            Thread _center = new Thread((x) =>
            {
                var session = x as UserSessionContext;
                session.TaskSchedulingDelayWorker.StartWorkLoop();
            });
            _center.Start(input);
        }

        /// <summary>
        /// Sets up a upload data thread
        /// </summary>
        /// <param name="input"></param>
        public static void CreateAndStartUploader(UserSessionContext input)
        {
            Thread _center = new Thread((x) =>
                                            {
                                                var session = x as UserSessionContext;
                                                session.UploadDataTaskScheduler.StartWorkLoop();
                                            });
            _center.Start(input);
        }

        /// <summary>
        /// Sets up a download data thread
        /// </summary>
        /// <param name="input"></param>
        public static void CreateAndStartDownloader(UserSessionContext input)
        {
            Thread _center = new Thread((x) =>
                                            {
                                                var session = x as UserSessionContext;
                                                session.DownloadDataTaskScheduler.StartWorkLoop();
                                            });
            _center.Start(input);
        }

        /// <summary>
        /// Sets up a non data transmission thread
        /// </summary>
        /// <param name="input"></param>
        public static void CreateAndStartNonDataTranmission(UserSessionContext input)
        {
            Thread center = new Thread((x) =>
                                           {
                                               var session = x as UserSessionContext;
                                               session.NonDataTransimissionTaskScheduler.StartWorkLoop();
                                           });
            center.Start(input);
        }

        #endregion
        #region Code for background poller thread

        /// <summary>
        /// Create and start background poller thread
        /// </summary>
        /// <param name="input"></param>
        public static void CreateAndStartPoller(UserSessionContext input)
        {
            Thread _center = new Thread((x) =>
                {
                    var session = x as UserSessionContext;
                    while (true)
                    {
                        // The wait blocks until the timer or a notification sets the event.
                        // Killing the session must also set it, or this thread never sees
                        // IsKilling.
                        session.StartPollerEvent.WaitOne();
                        if (session.IsKilling)
                        {
                            break;
                        }
                        ZeroPenaltyLogger.ZPDebug(_logger, () => "Poller wakened ..." + DateTime.Now.ToShortDateString());

                        // pull diff from the server
                        try
                        {
                            // A server revision of 0 means no diff base exists yet. The whole tree
                            // is downloaded first to learn the highest revision, then the diff is
                            // pulled from it.
                            if (session.InstanceContext.ServerRevision > 0)
                            {
                                session.Command.DownloadDiff();
                            }
                            else
                            {
                                Int64 maxRevision = 0;
                                session.Command.DownloadEntireSystemHelper(null, session.LifeTimeContext.RootMetadata, true, ref maxRevision);
                                // The revision only moves forward; a lower maxRevision from the
                                // full download is ignored.
                                if (maxRevision > session.InstanceContext.ServerRevision)
                                {
                                    session.InstanceContext.ServerRevision = maxRevision;
                                }
                                session.Command.DownloadDiff();
                            }

                            // wake the loader at the last step
                            session.LoadTaskEvent.Set();
                        }
                        catch (Exception e)
                        {
                            ZeroPenaltyLogger.ZPError(_logger, e);
                        }

                        // restart SignalR for communicating
                        if (!session.PollingBehaviorController.IsSignalRWorking)
                        {
                            session.StartReceiveNotifications();
                        }
                    }
                });
            _center.Start(input);
        }
        #endregion
        #region Code for sanity check
        /// <summary>
        /// Set up sanity check
        /// </summary>
        /// <param name="input"></param>
        public static void StartSanityCheck(UserSessionContext input)
        {
            // Each call starts a new thread. The 5-minute gate below limits the full rescan, not
            // thread creation.
            Thread _center = new Thread((x) =>
                {
                    var session = x as UserSessionContext;
                    if (session.IsKilling)
                        return;


                    var diff = session.SyncMetric.CalculateDifferences();
                    session.SyncMetric.CalculateUsageDifference();

                    // When metadata matches both local and server counts, the check ends before
                    // the lock.
                    if (diff.Item1 == 0 && diff.Item2 == 0)
                    {
                        return;

                    }

                    lock (_sanityLocker)
                    {
                        // A full rescan runs at most once every 5 minutes across all sessions,
                        // since the locker and the timestamp are static.
                        if (_lastSanityCheckTime.AddMinutes(5) > DateTime.Now)
                        {
                            return;
                        }

                        _lastSanityCheckTime = DateTime.Now;

                        int fileCount = 0;

                        // folderCount starts at 1 for the local scan but at 0 for the metadata scan
                        // below, so local folder totals carry that extra 1.
                        int folderCount = 1;

                        Int64 totalSize = 0;


                        DirAndFileCounter.Scan(session.FileSystemContext.UserCylenoRootFolder, ref folderCount, ref fileCount, ref totalSize);

                        session.SyncMetric.UpdateLocalCounters(fileCount, folderCount);
                        session.SyncMetric.UpdateLocalUsage(totalSize);

                        // Reset before reuse: ScanMetadata accumulates into the ref counters.
                        folderCount = 0;
                        fileCount = 0;

                        session.InstanceContext.LocalFileSystemScanner.ScanMetadata(session.LifeTimeContext.RootMetadata, ref folderCount, ref fileCount);

                        session.SyncMetric.UpdateMetadataCounters(fileCount, folderCount);

                        // Server counters are refreshed after the local recount, so the second
                        // CalculateDifferences compares fresh values on both sides.
                        session.InitServerStatus();
                        diff = session.SyncMetric.CalculateDifferences();

                        // A negative local difference means more items on disk than in metadata,
                        // so the local drive is rescanned. Otherwise a server mismatch triggers a
                        // full download.
                        if (diff.Item1 < 0)
                        {
                            session.InstanceContext.LocalFileSystemScanner.ScanEntireDriver(null, false, true);
                        }
                        else if (diff.Item2 != 0)
                        {
                            session.Command.DownloadEntireSystem();
                        }
                    }
                });
            _center.Start(input);
        }
        #endregion

        /// <summary>
        /// Sets up a load local task queue to the scheduler center
        /// Note that: in Cyleno instance context, we should but can not add to check if the user is signed in; or,
        /// we can not load the instance successfully. We assume that we have signed in when we call load task
        /// </summary>
        /// <param name="input"></param>
        public static void CreateAndStartLoader(UserSessionContext input)
        {
            Thread _center = new Thread((x) =>
            {
                var session = x as UserSessionContext;
                // On start, every task left in the working file is moved back to the pending file.
                // Any work in progress when the client last stopped is then re-queued through the
                // normal pending path.
                IScheduleTaskRepositoryTable task = RepositoryTableFactory.CreateOrGetScheduleTaskTable();
                IEnumerable<ScheduleTask> allScheduleTasks = task.LoadScheduleTask(session.FileSystemContext.WorkingTaskFileFullPath);
                task.InsertScheduleTask(session.FileSystemContext.UserPendingTaskFileFullPath, allScheduleTasks);
                // int.MaxValue clears the whole working file.
                task.DeleteScheduleTask(session.FileSystemContext.WorkingTaskFileFullPath, int.MaxValue);

                while (true)
                {
                    // First, this thread should stop at this point and wait for wake up signal (e.g. user's queue is empty, new write task is finished)
                    session.LoadTaskEvent.WaitOne();
                    if (session.IsKilling)
                    {
                        break;
                    }
                    ZeroPenaltyLogger.ZPDebug(_logger,
                        () => "Task queue is empty and start to load more tasks from disk ...");
                    // Tasks load only when the in-memory queue is empty, so a wake-up while work
                    // is pending does nothing.
                    if (session.HasNoPendingTasks()) // User has no task in the queue
                    {
                        try
                        {
                            IEnumerable<ScheduleTask> pendingTasks = task.LoadScheduleTask(session.FileSystemContext.UserPendingTaskFileFullPath,
                                maxNumberOfTasks);
                            if (pendingTasks.Count() == 0)
                            {
                                // With no pending work, the local revision is raised to the server
                                // revision and a background consistency check is started.
                                if (session.InstanceContext.ServerRevision > session.InstanceContext.LocalRevision)
                                {
                                    session.InstanceContext.LocalRevision = session.InstanceContext.ServerRevision;
                                    // Since it is a sanity check for now, no need to wait for it after trigger it
                                    SessionThreads.StartSanityCheck(session);
                                }
                                continue;
                            }

                            // send the pending tasks back to working task
                            task.InsertScheduleTask(session.FileSystemContext.WorkingTaskFileFullPath, pendingTasks);
                            ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format("Just send {0} tasks (normal) into the scheduler queue.", pendingTasks.Count()));
                            // This removes as many tasks as were loaded, assuming LoadScheduleTask
                            // returns the first entries of the pending file.
                            task.DeleteScheduleTask(session.FileSystemContext.UserPendingTaskFileFullPath, pendingTasks.Count());

                            foreach (var t in pendingTasks)
                            {
                                session.TaskSchedulingCenter.Enqueue(t);
                            }
                        }
                        catch (Exception e)
                        {
                            ZeroPenaltyLogger.ZPError(_logger,e);
                        }
                    }
                }
            });
            _center.Start(input);
        }
    }
}
