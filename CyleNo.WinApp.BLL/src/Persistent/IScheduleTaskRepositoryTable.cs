using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Utilities;

namespace CyleNo.WinApp.BLL.Persistent
{
    /// <summary>
    /// Persists scheduled sync tasks to XML files.
    /// </summary>
    public interface IScheduleTaskRepositoryTable
    {
        /// <summary>
        /// max limits how many tasks are loaded; null loads all.
        /// </summary>
        IEnumerable<ScheduleTask> LoadScheduleTask(string xmlFile, int? max = null);
 
        /// <summary>
        /// Delete the entry that binds to the pass-in ScheduleTask instance 
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <param name="task"></param>
        /// <returns>Return false when deletion fails somehow.</returns>
        bool DeleteScheduleTask(string xmlFile, ScheduleTask task);

        /// <summary>
        /// Deletes by count rather than by task.
        /// </summary>
        bool DeleteScheduleTask(string xmlFile, int max);

        /// <summary>
        /// Update the entry that the binds to the pass-in ScheduleTask instance
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <param name="properties"></param>
        /// <returns>Return false when inserting fails for whatever reason.</returns>
        bool UpdateScheduleTask(string xmlFile, ScheduleTask properties);

        /// <summary>
        /// Insert the entry that the binds to the pass-in ScheduleTask instance
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <param name="properties"></param>
        /// <returns>Return false when inserting fails for whatever reason.</returns>
        bool InsertScheduleTask(string xmlFile, ScheduleTask properties);

        bool InsertScheduleTask(string xmlFile, IEnumerable<ScheduleTask> tasks);

        /// <summary>
        /// Moves the stored tasks from the src file to the dst file.
        /// </summary>
        void MoveScheduleTasks(string src, string dst);
    }
}
