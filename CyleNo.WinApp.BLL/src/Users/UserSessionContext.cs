/*
 * Ties together one signed-in session: it keeps the user contexts and API client handed in, and
 * creates the wake-up events, the Commands helper, five ScheduleTaskConsumer workers and the
 * poller decider. Start launches the session threads through SessionThreads, starts the decider
 * and real-time notifications, then sets the events so the loader and poller run at once. Stop
 * reverses this by raising IsKilling and waking every worker. Real-time notifications only adjust
 * the decider: a working subscription marks the signal as working and forwards each notification,
 * and a closed connection marks it not working.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using CyleNo.SDK;
using CyleNo.WinApp.BLL.Operations;
using CyleNo.WinApp.BLL.Realtime;


namespace CyleNo.WinApp.BLL.Users
{
    public class UserSessionContext
    {
        private static ILog _logger = LogManager.GetLogger(typeof(UserSessionContext));

        private readonly UserLifeTimeContext _lifeTimeContext;
        private readonly UserFileSystemContext _fileSystemContext;
        private readonly UserInstanceContext _instanceContext;
        private readonly UserSyncMetrics _syncMetrics;
        private readonly Client _client;

        private readonly object _locker;
        /// <summary>
        /// Read and written by different threads through IsKilling, which guards every access with
        /// _locker.
        /// </summary>
        private bool _isKilling;

        public UserLifeTimeContext LifeTimeContext
        {
            get { return _lifeTimeContext; }
        }

        public UserFileSystemContext FileSystemContext
        {
            get { return _fileSystemContext; }
        }

        public UserInstanceContext InstanceContext
        {
            get { return _instanceContext; }
        }

        public UserSyncMetrics SyncMetric
        {
            get { return _syncMetrics; }
        }

        public bool IsKilling
        {
            get
            {
                lock (_locker)
                {
                    return _isKilling;
                }
            }
            set
            {
                lock (_locker)
                {
                    _isKilling = value;
                }
            }
        }

        /// <summary>
        /// All three are created unsignaled. Start sets each once, and each Set releases one
        /// waiting thread before the event resets.
        /// </summary>
        private readonly AutoResetEvent _loadTaskEvent;
        private readonly AutoResetEvent _startPollerEvent;
        private readonly AutoResetEvent _cylenoNotificationEvent;

        private readonly Commands _command;

        public AutoResetEvent LoadTaskEvent
        {
            get { return _loadTaskEvent; }
        }

        public AutoResetEvent StartPollerEvent
        {
            get { return _startPollerEvent; }
        }

        public AutoResetEvent CylenoNotificationEvent
        {
            get { return _cylenoNotificationEvent; }
        }

        public Client Client
        {
            get { return _client; }
        }

        public Commands Command
        {
            get { return _command; }
        }

        private readonly ScheduleTaskConsumer _taskSchedulingCenter;
        private readonly ScheduleTaskConsumer _nonDataTransmissionTaskScheduler;
        private readonly ScheduleTaskConsumer _uploadDataTaskScheduler;
        private ScheduleTaskConsumer _downloadDataTaskScheduler;
        private readonly ScheduleTaskConsumer _taskSchedulingDelayWorker;

        public ScheduleTaskConsumer TaskSchedulingCenter
        {
            get { return _taskSchedulingCenter; }
        }

        public ScheduleTaskConsumer NonDataTransimissionTaskScheduler
        {
            get { return _nonDataTransmissionTaskScheduler; }
        }

        public ScheduleTaskConsumer UploadDataTaskScheduler
        {
            get { return _uploadDataTaskScheduler; }
        }

        public ScheduleTaskConsumer DownloadDataTaskScheduler
        {
            get { return _downloadDataTaskScheduler; }
        }

        public ScheduleTaskConsumer TaskSchedulingDelayWorker
        {
            get { return _taskSchedulingDelayWorker; }
        }

        private readonly PollerBehaviorDecider _pollerBehaviorDecider;

        public PollerBehaviorDecider PollingBehaviorController
        {
            get { return _pollerBehaviorDecider; }
        }



        /// <summary>
        /// True only when all five consumers report IsIdle at the moment each is checked; a task
        /// enqueued right afterwards can make the answer stale.
        /// </summary>
        public bool HasNoPendingTasks()
        {
            return TaskSchedulingCenter.IsIdle && NonDataTransimissionTaskScheduler.IsIdle && DownloadDataTaskScheduler.IsIdle && UploadDataTaskScheduler.IsIdle && TaskSchedulingDelayWorker.IsIdle;
        }

        /// <summary>
        /// Holds the teardown for the current notification subscription; it is added once the proxy
        /// has started and clears itself after running.
        /// </summary>
        private event Action onNotyConnectionClosed;

        /// <summary>
        /// Every worker receives this context while the constructor is still running. Fields
        /// assigned above a given line are already set when that worker is built, and those
        /// assigned below it are still null.
        /// </summary>
        internal UserSessionContext(UserLifeTimeContext lifeTimeContext, UserFileSystemContext fileSystemContext, UserInstanceContext instanceContext, UserSyncMetrics syncMetrics, Client client)
        {
            _locker = new object();
            _lifeTimeContext = lifeTimeContext;
            _fileSystemContext = fileSystemContext;
            _instanceContext = instanceContext;
            _syncMetrics = syncMetrics;
            _client = client;
            _startPollerEvent = new AutoResetEvent(false);
            _loadTaskEvent = new AutoResetEvent(false);
            _cylenoNotificationEvent = new AutoResetEvent(false);
            _command = new Commands(this);
            _taskSchedulingCenter = new TaskSchedulerCenter(this);
            _nonDataTransmissionTaskScheduler = new TaskScheduler4NonDataTransmission(this);
            _uploadDataTaskScheduler = new TaskScheduler4UploadData(this);
            _downloadDataTaskScheduler = new TaskScheduler4DownloadData(this);
            _taskSchedulingDelayWorker = new TaskSchedulerDelay(this);
            _pollerBehaviorDecider = new PollerBehaviorDecider(this);
        }

        

        /// <summary>
        /// Reads plan details and the plan extension through Commands. It pushes quota, usage and
        /// server counters into the sync metrics and the plan name into the instance context;
        /// nothing is updated when plan details are null.
        /// </summary>
        public void InitServerStatus()
        {
            var planExtension = _command.GetPlanExtension();
            var planDetails = _command.GetPlanDetails();
            if (planDetails != null)
            {
                long quataLimitInMB = 2048;
                var capacityInGig = "2";
                var quotaLimitInGigInt = 2;

                // Worked example: capacityInGig "5" gives 5 * 1024 = 5120 MB.
                capacityInGig = planDetails["capacityInGig"];
                // A missing or non-numeric value keeps the 2 GB default set above.
                if (int.TryParse(capacityInGig, out quotaLimitInGigInt))
                    quataLimitInMB = quotaLimitInGigInt*1024;

                var planName = planExtension["plan"];

                _instanceContext.planName = planName;

                // Unlike the TryParse calls around it, long.Parse throws on text that is not a
                // number. Usage is reduced to whole megabytes by integer division, so 3,670,016
                // bytes gives 3 MB.
                var usedInBytes = long.Parse(planDetails["usedInBytes"]);
                _syncMetrics.UpdateUsage(quataLimitInMB, usedInBytes/1024/1024);

                var countOfFolders = planDetails["countOfFolders"];
                // Folder and file counts fall back to 0 when the text does not parse.
                int countOfFoldersint = 0;
                int.TryParse(countOfFolders, out countOfFoldersint);

                var countOfFiles = planDetails["countOfFiles"];
                int countOfFilesint = 0;
                int.TryParse(countOfFiles, out countOfFilesint);

                _syncMetrics.UpdateSeverCounters(countOfFilesint, countOfFoldersint);
            }
        }

        /// <summary>
        /// The events are set only after all threads are started. An AutoResetEvent stays signaled
        /// until a thread waits on it, so a thread that reaches its wait later still gets the
        /// wake-up.
        /// </summary>
        public void Start()
        {
            SessionThreads.CreateAndStartSchedulerCenter(this);
            SessionThreads.CreateAndStartDownloader(this);
            SessionThreads.CreateAndStartUploader(this);
            SessionThreads.CreateAndStartNonDataTranmission(this);
            SessionThreads.CreateAndStartTaskDelayWorker(this);
            SessionThreads.CreateAndStartLoader(this);
            SessionThreads.CreateAndStartPoller(this);
            _pollerBehaviorDecider.Start();

            StartReceiveNotifications();

            LoadTaskEvent.Set();
            StartPollerEvent.Set();
            CylenoNotificationEvent.Set();
        }

        /// <summary>
        /// IsKilling is set first; then the loader and the poller are woken and each consumer gets
        /// an empty wake-up item, so every session thread sees IsKilling and returns. The threads
        /// themselves are not joined here.
        /// </summary>
        public void Stop()
        {
            // Notification teardown runs on a thread-pool task that is not awaited, so it may
            // finish after Stop returns.
            StopReceiveNotifications();
            _pollerBehaviorDecider.Stop();
            IsKilling = true;
            LoadTaskEvent.Set();
            StartPollerEvent.Set();
            TaskSchedulingCenter.Enqueue(null);
            NonDataTransimissionTaskScheduler.Enqueue(null);
            UploadDataTaskScheduler.Enqueue(null);
            DownloadDataTaskScheduler.Enqueue(null);
            TaskSchedulingDelayWorker.Enqueue(null);
        }

        /// <summary>
        /// Runs on a thread-pool task. Any earlier subscription's teardown runs first. A proxy is
        /// then built from the file-system API endpoint and the client's current access token, with
        /// a close callback that runs the same teardown.
        /// </summary>
        public void StartReceiveNotifications()
        {
           
            Task.Run(() =>
            {
                // Read once, as another thread may clear the handler in between.
                var closed = onNotyConnectionClosed;
                if (closed != null)
                {
                    closed();
                }
                var proxy = new SignalRConnectionProxy(SDK.Environments.FILESYS_API_ENDPOINT, Client.OAuth.AccessToken, () =>
                {
                    var closed = onNotyConnectionClosed;
                    if (closed != null)
                    {
                        closed();
                    }
                });
                // The subscription and the teardown handler are set up only inside the Start
                // callback, so a close before that point finds no handler to run.
                proxy.Start(() =>
                {
                    proxy.Subscribe("id", () =>
                    {
                        // The signal is marked working only after the subscription succeeds; each
                        // later notification is forwarded to the decider.
                        _pollerBehaviorDecider.SetSignalWorking(true);
                        proxy.AddOnNotificationHandler((x, y) =>
                        {
                            _pollerBehaviorDecider.OnNotification();
                        });
                    });
                    onNotyConnectionClosed += () =>
                    {
                        _pollerBehaviorDecider.SetSignalWorking(false);
                        proxy.Unsubscribe("id");
                        // Clearing the event makes this teardown run once, even if both the close
                        // callback and StopReceiveNotifications invoke it.
                        onNotyConnectionClosed = null;
                    };
                });
            });
        }

        private void StopReceiveNotifications()
        {
            Task.Run(() =>
            {
                // Read once, as another thread may clear the handler in between.
                var closed = onNotyConnectionClosed;
                if (closed != null)
                {
                    closed();
                }
            });
          
        }
    }

   
}
