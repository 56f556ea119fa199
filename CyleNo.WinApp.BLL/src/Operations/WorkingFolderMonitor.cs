/*
 * Watches registered folders by polling every 30 seconds and calls the supplied callback with a
 * folder's path when its count of files plus subfolders grows. It also calls the callback once
 * more when the folder has been watched for over 30 minutes, then drops it. Add registers or
 * re-registers a folder with a fresh payload and starts the timer if it is not running. Work stops
 * and disposes the timer once no folders are left. Both timer creation and teardown happen under
 * _timerLock, because timer ticks run on pool threads and can overlap.
 */
using CyleNo.WinApp.BLL.Utilities;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Timers;
using log4net;

namespace CyleNo.WinApp.BLL.Operations
{
    public class WorkingFolderMonitor
    {
        protected class PayLoad
        {
            public int ChildrenCount { get; set; }
            public DateTime CreatedOn { get; set; }

            public PayLoad()
            {
                // A count of 0 means the first poll fires the callback for any folder that is not
                // empty.
                ChildrenCount = 0;
                CreatedOn = DateTime.Now;
            }
        }

        protected ILog _logger = LogManager.GetLogger("CyleNo.WinApp.BLL.Dedication");
        /// <summary>
        /// Age limit counted from CreatedOn, which is set when Add runs and is not moved forward by
        /// later growth.
        /// </summary>
        static TimeSpan maxElapseTime = new TimeSpan(0, 30, 0);

        private ConcurrentDictionary<string, PayLoad> _rep;
        private Action<string> _func;
        private object _timerLock;
        private Timer _pollerTimer;

        public WorkingFolderMonitor(Action<string> func)
        {
            _rep = new ConcurrentDictionary<string, PayLoad>();
            _func = func;
            _timerLock = new object();
        }

        private void Work()
        {
            ZeroPenaltyLogger.ZPDebug(_logger, () =>
            {
                return "Start to can any changes on the folders in question.";
            });
            // ConcurrentDictionary allows entries to be removed while it is enumerated, so
            // TryRemove inside the loop is allowed.
            foreach (var entry in _rep)
            {
                var key = entry.Key;
                var pl = entry.Value;
                // A folder that no longer exists is dropped without a callback.
                if (!Directory.Exists(key))
                {
                    _rep.TryRemove(key, out pl);
                    continue;
                }
                try 
                {
                    ZeroPenaltyLogger.ZPDebug(_logger, () =>
                    {
                        return string.Format("key: {0}, count: {1}, created: {2}, ", key, pl.ChildrenCount, pl.CreatedOn);
                    });
                    var newCount = Directory.GetFiles(key).Length + Directory.GetDirectories(key).Length;

                    ZeroPenaltyLogger.ZPDebug(_logger, () =>
                    {
                        return string.Format("New count: {0}", newCount);
                    });

                    // Only growth fires the callback, and a lower count is never stored. Example:
                    // stored 3, then 2 files: no call; back to 3: no call; 4: call and store 4.
                    if (newCount > pl.ChildrenCount)
                    {
                        _func(key);
                        pl.ChildrenCount = newCount;
                        // A folder that grew skips the age check this round.
                        continue;
                    }

                    // An old folder gets one last callback before it is removed.
                    if (DateTime.Now.Subtract(pl.CreatedOn) > maxElapseTime)
                    {
                        _func(key);
                        _rep.TryRemove(key, out pl);
                        ZeroPenaltyLogger.ZPDebug(_logger, () =>
                        {
                            return string.Format("Removed outdated item: {0}", key);
                        });
                    }
                }
                catch(Exception ex)
                {
                    // A failure on one folder is logged and the loop goes on to the rest.
                    _logger.Error(ex);
                }
            }
            lock (_timerLock)
            {
                // An overlapping run may have stopped the timer already.
                if (_rep.Count == 0 && _pollerTimer != null)
                {
                    _pollerTimer.Enabled = false;
                    _pollerTimer.Dispose();
                    _pollerTimer = null;
                }
            }
        }

        private void Supervise()
        {
            lock (_timerLock)
            {
                if (_pollerTimer != null)
                    return;

                // Elapsed runs Work every 30000 ms on a thread-pool thread.
                _pollerTimer = new Timer(1000 * 30);
                _pollerTimer.Elapsed += (e, f) => { Work(); };
                _pollerTimer.Enabled = true;
            }
        }

        public void Add(string key)
        {
            PayLoad pl;
            // Re-adding a folder already watched resets its count to 0 and its age to now.
            _rep.TryRemove(key, out pl);
            _rep[key] = new PayLoad();
            Supervise();
            ZeroPenaltyLogger.ZPDebug(_logger, () =>
              {
                  return string.Format("Start to monitor the folder {0}",key);
              });

        }
    }
}
