using log4net;
using System;
using System.Linq;
using CyleNo.WinApp.BLL.Utilities;
using System.Timers;

namespace CyleNo.WinApp.BLL.Users
{
    /// <summary>
    /// This class holds the responsibility of managing poller time and working speed
    /// of SignalR / background poller
    /// </summary>
    public class PollerBehaviorDecider
    {
        // thread control
        private readonly object _locker;

        // local copy of context
        private readonly UserSessionContext _sessionContext;

        // maximum changing speed
        public const int MaxSpeed = 5;

        // signal to decide if upload first
        private const bool _uploadFirst = true;

        // indicates if SignalR is working
        private bool _isSignalRWorking;

        // maximum poll interval
        private long _maxPollInterval = 30L;

        // controller for adjust the changing speed for background poller service
        private int _changingSpeed;

        // remember the last time of notification
        private DateTime _lastTimeNotification;

        // next poll time
        private DateTime _nextPollingTime;

        // background minute-by-minute timer 
        private readonly System.Timers.Timer _pollerTimer;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sessionContext"></param>
        public PollerBehaviorDecider(UserSessionContext sessionContext)
        {
            _locker = new object();
            _changingSpeed = 0;
            _sessionContext = sessionContext;
            _maxPollInterval = Settings.Default.ForceSyncPeriod;
            _isSignalRWorking = false;
            _pollerTimer = new System.Timers.Timer(60 * 1000);
            // Runs once a minute on a thread-pool thread. The lock serialises it with
            // OnNotification, SetSignalWorking and UpdateSpeedBy, which change the same fields.
            _pollerTimer.Elapsed += (e, f) =>
                {
                    lock (_locker)
                    {
                        var timeFlag = DateTime.Now;
                        // this is for updating poller window; remainings of files / folder synchronization
                        _sessionContext.SyncMetric.CalculateRemainings();


                        // this is to decide if poll
                        #region PollerDecider

                        if (_isSignalRWorking && DateTime.Now < _nextPollingTime)
                            return;

                        // The wait grows as 2^speed minutes and is capped at ForceSyncPeriod.
                        // Speed 0 gives 1 minute and speed 5 gives 32 minutes. With
                        // ForceSyncPeriod 30, speed 5 is clamped to 30.
                        double polling_minutes = Math.Ceiling(Math.Pow(2, _changingSpeed));
                        if (polling_minutes < 0) polling_minutes = 0;
                        if (polling_minutes > Settings.Default.ForceSyncPeriod)
                            polling_minutes = Settings.Default.ForceSyncPeriod;

                        // The extra minute covers the one-minute tick. Speed 0 sets the next poll
                        // 2 minutes from now.
                        _nextPollingTime = timeFlag.AddMinutes(1 + polling_minutes);

                        #endregion


                        // this is to start a new poller
                        ZeroPenaltyLogger.ZPDebug(_logger,
                            () => "Wakening Poller ..." + DateTime.Now.ToShortDateString());
                        // The poll is skipped above only while SignalR is reported working and the
                        // next poll time has not come. Otherwise the poller thread is woken on
                        // every tick.
                        _sessionContext.StartPollerEvent.Set();
                        _lastTimeNotification = timeFlag;
                    }
                };
            _pollerTimer.Enabled = true;
        }

        private static ILog _logger = LogManager.GetLogger(typeof (SessionThreads));

        /// <summary>
        /// if remaining is not 0; do not poll
        /// if remaining is 0; poll from server
        /// </summary>
        /// <param name="remainings"></param>
        private bool DecidePollFromRemaining(Tuple<int, int> remainings)
        {
            int localR = remainings.Item1;
            int serverR = remainings.Item2;

            if (serverR > 0 || localR > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if SignalR is working
        /// </summary>
        public bool IsSignalRWorking
        {
            get
            {
                lock (_locker)
                {
                    return _isSignalRWorking;
                }
            }
        }

        /// <summary>
        /// Turn on or off the status of signalR
        /// </summary>
        /// <param name="flag"></param>
        public void SetSignalWorking(bool flag)
        {
            lock (_locker)
            {
                _isSignalRWorking = flag;
            }
        }

        /// <summary>
        /// Reset the polling status and start the timer
        /// </summary>
        public void Start()
        {
            // The fields are written under the lock, as the Elapsed handler may be running.
            lock (_locker)
            {
                _isSignalRWorking = false;
                _nextPollingTime = DateTime.Now;
                _lastTimeNotification = DateTime.Now;
            }
            _pollerTimer.Enabled = true;
        }


        /// <summary>
        /// Stop the timer
        /// </summary>
        public void Stop()
        {
            _pollerTimer.Enabled = false;
        }


        /// <summary>
        /// Speed control block
        /// </summary>
        /// <param name="increase"></param>
        /// <param name="step"></param>
        public void UpdateSpeedBy(bool increase, int step = 1)
        {
            lock (_locker)
            {
                if (increase)
                {
                    // The speed is kept within 0..MaxSpeed, so the poll wait stays between 1 and
                    // 32 minutes before the ForceSyncPeriod cap.
                    _changingSpeed += step;
                    if (_changingSpeed > MaxSpeed)
                    {
                        _changingSpeed = MaxSpeed;
                    }
                }
                else
                {
                    _changingSpeed -= step;
                    if (_changingSpeed < 0)
                    {
                        _changingSpeed = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Signal to realtime poller
        /// </summary>
        public void OnNotification()
        {
            lock (_locker)
            {
                // A received notification marks SignalR as working. From then on, timer ticks skip
                // polling until _nextPollingTime passes.
                if (!_isSignalRWorking)
                    _isSignalRWorking = true;
                _lastTimeNotification = DateTime.Now;
                _logger.Info("Notification from the server; waking the poller.");
                // Each notification wakes the poller at once, independent of the timer schedule.
                _sessionContext.StartPollerEvent.Set();
            }
        }
    }
}
