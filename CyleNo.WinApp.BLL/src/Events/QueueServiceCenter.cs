/*
 * Keeps a first-in, first-out activity queue capped at 20 items. Every add goes through
 * EnqueueAndMaintainLimit, which evicts the oldest items, passes each one to a caller-given
 * action, and then appends the new item and raises the base class's activity event. Subclasses
 * supply their own eviction action; the plain Enqueue here drops evicted items without doing
 * anything else.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace CyleNo.WinApp.BLL.Events
{
    public class QueueServiceCenter<T>
        : ServiceCenter<T>
    {
        /// <summary>
        /// Cap on queued items used by EnqueueAndMaintainLimit and by subclasses such as
        /// SyncActivityService when loading.
        /// </summary>
        protected const int _activitiesUpperbound = 20; // needs to save space

        protected readonly ConcurrentQueue<T> _typeSafeRep;
        private readonly Object _queueLock;

        public QueueServiceCenter()
            : base()
        {
            _typeSafeRep = new ConcurrentQueue<T>();
            _rep = _typeSafeRep;
            _queueLock = new Object();
        }

        public override void Clear()
        {
            while (_typeSafeRep.Count() > 0)
            {
                T dummy;
                _typeSafeRep.TryDequeue(out dummy);
            }
        }

        /// <summary>
        /// The item is in the queue before subscribers are called, so a handler that reads
        /// ActivityQueue already sees it.
        /// </summary>
        protected void EnqueueAndFire(T obj)
        {
            _typeSafeRep.Enqueue(obj);

            ActivityEventArgs args = new ActivityEventArgs(obj);
            this.OnNewActivity(args);
        }

        /// <summary>
        /// Example: with 20 items queued, adding one dequeues the oldest (19 left), runs
        /// removeAction on it, then appends the new one (20 again). If a dequeue yields null, it
        /// returns false and nothing is appended. Subscribers run while _queueLock is held.
        /// </summary>
        protected bool EnqueueAndMaintainLimit(T obj, Action<T> removeAction)
        {
            // Multiple threads are trying to add activities
            lock (_queueLock)
            {
                while (_typeSafeRep.Count >= _activitiesUpperbound)
                {
                    T activityEntry;
                    _typeSafeRep.TryDequeue(out activityEntry);

                    if (activityEntry != null)
                    {
                        removeAction(activityEntry);
                    }
                    else
                    {
                        return false;
                    }
                }

                // Appended under the same lock as the check, so the cap holds for concurrent
                // callers.
                this.EnqueueAndFire(obj);
            }

            return true;
        }

        public override bool Enqueue(T obj)
        {
            // Evicted items go to a callback that only calls Identity, so they are simply dropped.
            return this.EnqueueAndMaintainLimit(obj, (T x) =>
                {
                    Identity(x);
                });
        }

        private T Identity(T obj)
        {
            return obj;
        }
    }
}
