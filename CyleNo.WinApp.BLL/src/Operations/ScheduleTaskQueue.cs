using System.Collections.Concurrent;
using CyleNo.WinApp.BLL.Repository;

namespace CyleNo.WinApp.BLL.Operations
{
    /// <summary>
    /// The tasks waiting for one consumer, taken in the order they came.
    /// </summary>
    public class ScheduleTaskQueue
    {
        public ScheduleTaskQueue()
        {
            Impl = new BlockingCollection<ScheduleTask>();
        }

        /// <summary>
        /// The consumer's work loop blocks on this collection until a task arrives.
        /// </summary>
        public BlockingCollection<ScheduleTask> Impl { get; private set; }

        public void Enqueue(ScheduleTask task)
        {
            Impl.Add(task);
        }
    }
}
