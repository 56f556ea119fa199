/*
 * Moves a scheduled sync task through several consumers: TaskSchedulerCenter validates it, checks
 * the storage quota and counts its attempts, then hands it to the session's delay worker.
 * TaskSchedulerDelay waits for a backoff chosen by the task's last error, using a timer, and then
 * routes the task by its object state to the upload, download or non-data-transmission scheduler.
 * Each consumer class sets its priority and logger in PostCtor, and the three transfer schedulers
 * run the base class DoWork.
 */
using System.Collections.Generic;
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Threading;
using CyleNo.WinApp.BLL.Events;
using CyleNo.WinApp.BLL.Persistent;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;
using CyleNo.WinApp.BLL.Extensions;
using CyleNo.WinApp.BLL.Utilities;
using log4net;

namespace CyleNo.WinApp.BLL.Operations
    {
    public class TaskSchedulerDelay : ScheduleTaskConsumer
        {
        /// <summary>
        /// Guards both waiting lists, which are changed from DoWork and from timer callbacks on
        /// other threads.
        /// </summary>
        private object _timerLock;
        /// <summary>
        /// Tasks whose computed backoff is under 3 go to the short list, longer ones to the long
        /// list; the lists only record waiting tasks, while the timers do the dispatching.
        /// </summary>
        private List<ScheduleTask> _shortTimeWaitingList;
        private List<ScheduleTask> _longTimeWaitingList;

        public TaskSchedulerDelay(UserSessionContext sessionContext) : base(sessionContext)
            { }

        protected override void PostCtor()
            {
            _priority = TaskSchedulerPriority.DelayScheduling;
            _timerLock = new object();
            _shortTimeWaitingList = new List<ScheduleTask>();
            _longTimeWaitingList = new List<ScheduleTask>();
            _logger = LogManager.GetLogger(typeof(TaskSchedulerDelay));
            }

        private void InsertWaitingList(ScheduleTask task, bool isShortTime)
            {
            lock (_timerLock)
                {
                if (isShortTime)
                    {
                    _shortTimeWaitingList.Add(task);
                    }
                else
                    {
                    _longTimeWaitingList.Add(task);
                    }
                }
            }

        /// <summary>
        /// Removes the first entry whose UId equals the task's, so a task inserted twice needs two
        /// removals; a task not found leaves the list unchanged.
        /// </summary>
        private void RemoveWaitingList(ScheduleTask task, bool isShortTime)
            {
            lock (_timerLock)
                {
                var list = isShortTime ? _shortTimeWaitingList : _longTimeWaitingList;
                var pos = -1;
                for (var i = 0; i < list.Count; i++)
                    {
                    if (string.Equals(task.UId, list[i].UId, StringComparison.CurrentCulture))
                        {
                        pos = i;
                        break;
                        }
                    }
                if (pos > -1)
                    {
                    list.RemoveAt(pos);
                    }
                }
            }

        /// <summary>
        /// Locally added and modified tasks go to upload, locally deleted and renamed tasks to the
        /// non-data scheduler, remotely added and deleted tasks to download; a task in any other
        /// state is not enqueued anywhere.
        /// </summary>
        private void Dispatch(ScheduleTask task)
            {
            var taskProp = task.Properties;
            if (taskProp.State == ObjectState.LocallyAdded)
                {
                _sessionContext.UploadDataTaskScheduler.Enqueue(task);
                return;
                }
            if (taskProp.State == ObjectState.LocallyDeleted)
                {
                _sessionContext.NonDataTransimissionTaskScheduler.Enqueue(task);
                return;
                }
            if (taskProp.State == ObjectState.LocallyModified)
                {
                _sessionContext.UploadDataTaskScheduler.Enqueue(task);
                return;
                }
            if (taskProp.State == ObjectState.LocallyRenamed)
                {
                _sessionContext.NonDataTransimissionTaskScheduler.Enqueue(task);
                return;
                }
            if (taskProp.State == ObjectState.RemotelyAdded)
                {
                _sessionContext.DownloadDataTaskScheduler.Enqueue(task);
                return;
                }
            if (taskProp.State == ObjectState.RemotelyDeleted)
                {
                _sessionContext.DownloadDataTaskScheduler.Enqueue(task);
                }
            }

        public override void DoWork(ScheduleTask task)
            {
            double sleepMinutes = 0;
            // Server communication and busy errors back off exponentially with the session
            // attempt; a resource restriction uses a fixed 5, and any other error leaves 0, which
            // dispatches at once.
            switch (task.LastError)
                {
                    case ScheduleTask.ErrorCode.ServerCommunication:
                    case ScheduleTask.ErrorCode.ServerBusy:
                        sleepMinutes = Math.Pow(2, task.SessionAttempts - 1);
                        break;
                    case ScheduleTask.ErrorCode.ResourceRestricted:
                        sleepMinutes = 5;
                        break;
                }
            // don't sleep 
            if (sleepMinutes < 0.05)
                {
                Dispatch(task);
                return;
                }

            // short-time sleep
            if (sleepMinutes < 3)
                {
                InsertWaitingList(task, true);
                // The interval is sleepMinutes times 30 seconds in milliseconds: SessionAttempts 1
                // gives sleepMinutes 1 and 30000 ms, 2 gives 2 and 60000 ms, while 3 gives 4,
                // which takes the long-time branch with 120000 ms.
                var timer = new Timer(sleepMinutes * 30 * 1000);
                timer.Elapsed += (e, f) =>
                    {
                    // System.Timers.Timer repeats by default, so it is stopped and disposed on the
                    // first tick before the task is taken off the list and dispatched.
                    timer.Enabled = false;
                    timer.Dispose();
                    RemoveWaitingList(task, true);
                    Dispatch(task);
                    };
                timer.Enabled = true;
                }
            else
                {
                // long-time sleep
                InsertWaitingList(task, false);
                // Same interval rule as the short branch; a resource restriction's fixed 5 lands
                // here with 150000 ms.
                var timer = new Timer(sleepMinutes * 30 * 1000);
                timer.Elapsed += (e, f) =>
                    {
                    timer.Enabled = false;
                    timer.Dispose();
                    RemoveWaitingList(task, false);
                    Dispatch(task);
                    };
                timer.Enabled = true;
                }
            }
        }
    public class TaskScheduler4UploadData : ScheduleTaskConsumer
        {
        public TaskScheduler4UploadData(UserSessionContext sessionContext) : base(sessionContext)
            { }

        protected override void PostCtor()
            {
            _priority = TaskSchedulerPriority.Uploader;
            _logger = LogManager.GetLogger(typeof(TaskScheduler4UploadData));
            }
        }
    public class TaskScheduler4DownloadData : ScheduleTaskConsumer
        {
        public TaskScheduler4DownloadData(UserSessionContext sessionContext) : base(sessionContext)
            { }

        protected override void PostCtor()
            {
            _priority = TaskSchedulerPriority.Downloader;
            _logger = LogManager.GetLogger(typeof(TaskScheduler4DownloadData));
            }

        public override void DoWork(ScheduleTask task)
            {
            base.DoWork(task);
            }
        }

    public class TaskScheduler4NonDataTransmission : ScheduleTaskConsumer
        {
        public TaskScheduler4NonDataTransmission(UserSessionContext sessionContext) : base(sessionContext)
            { }
        protected override void PostCtor()
            {
            _priority = TaskSchedulerPriority.NonFileDataTransmission;
            _logger = LogManager.GetLogger(typeof(TaskScheduler4NonDataTransmission));
            }
        }

    // #TASK_SCHEDULER
    public class TaskSchedulerCenter : ScheduleTaskConsumer
        {
        /// <summary>
        /// Static, so the count in the debug message runs across all center instances.
        /// </summary>
        private static int _taskCounter = 0;
        protected override void PostCtor()
            {
            _priority = TaskSchedulerPriority.TaskAssignment;
            _logger = LogManager.GetLogger(typeof(TaskSchedulerCenter));
            }
        public TaskSchedulerCenter(UserSessionContext sessionContext) : base(sessionContext)
            { }


        public override void DoWork(ScheduleTask task)
            {
            ZeroPenaltyLogger.ZPDebug(_logger, () => string.Format("handle a task({0}){1}{2}", _taskCounter++, Environment.NewLine, task.PrettyPrint(8)));

            // check task property
            if (task.Properties == null)
                {
                 // A task without properties loads them from the local or remote task properties
                 // file, chosen by whether its state is a local one; if none are found the task is
                 // deleted and dropped.
                 task.Properties=task.GetObjectProperties(task.State.IsLocalTask()
                        ? _sessionContext.FileSystemContext.UserLocalTaskPropertiesFileFullPath
                        : _sessionContext.FileSystemContext.UserRemoteTaskPropertiesFileFullPath);
                if (task.Properties == null)
                    {
                    ZeroPenaltyLogger.ZPFatal(_logger, () => "Identify an invalid task (with no properties at all)");
                    task.DeleteScheduleTask(_sessionContext.FileSystemContext);
                    return;                
                    }
                }

            // check disk quota
            if (_sessionContext.SyncMetric.IsStorageFull)
                {
                // With storage full, only local add and modify tasks are dropped, after a
                // storage-full state is posted, and other tasks go on; when storage is not full, a
                // not-full state is posted for every task handled.
                if (task.State == ObjectState.LocallyAdded || task.State == ObjectState.LocallyModified)
                    {
                    WorkContext.AppStatusService.Enqueue(AppStateFactory.CreateStorageFullState());                    
                    task.DeleteScheduleTask(_sessionContext.FileSystemContext);
                    return;
                    }
                }
            else
                {
                WorkContext.AppStatusService.Enqueue(AppStateFactory.CreateStorageNotFullState());
                }

            // The attempt count is raised and saved before the limit check, so a task is deleted
            // on the attempt after MaximalScheduleAttempts, for example on the 11th when the
            // maximum is 10.
            task.Attempts++;
            task.UpdateScheduleTask(_sessionContext.FileSystemContext);
            if (task.Attempts > Configurations.Instance.MaximalScheduleAttempts)
                {
                task.DeleteScheduleTask(_sessionContext.FileSystemContext);
                return;
                }

            // SessionAttempts cycles with the attempts: with SessionMaxAttempts 3, attempts 1, 2,
            // 3, 4 give 1, 2, 0, 1; on 0 the task is left without being marked or queued, and on
            // the next attempt the exponential backoff in TaskSchedulerDelay starts again from its
            // smallest step.
            task.SessionAttempts = task.Attempts%WorkContext.SessionMaxAttempts;
            if (task.SessionAttempts == 0)
                {
                return;
                }      

            ZeroPenaltyLogger.ZPDebug(_logger, ()=>string.Format("The associated local property is:{0}{1}", Environment.NewLine, task.Properties.PrettyPrint(8)));

            task.IsBeingProcessed = true;
            _sessionContext.TaskSchedulingDelayWorker.Enqueue(task);
            }
        }
    }
