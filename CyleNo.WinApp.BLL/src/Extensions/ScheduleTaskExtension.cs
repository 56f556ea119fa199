/*
 * Stores schedule tasks and their properties in repository tables. Adding first records the
 * properties in the local or remote task-properties file, chosen by whether the state is local,
 * and then inserts the task into the pending-task file. Deleting removes those properties and then
 * removes the task from the working-task file. Updating touches only the working file, and
 * GetObjectProperties reads properties back by UId.
 */
using System.Linq;

using log4net;

using CyleNo.WinApp.BLL.Persistent;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;
using CyleNo.WinApp.BLL.Utilities;

namespace CyleNo.WinApp.BLL.Extensions
{
    public static class ScheduleTaskExtension
    {
        private static readonly ILog _logger = LogManager.GetLogger("CyleNo.WinApp.BLL.Dedication");

        public static bool AddScheduleTask(this ScheduleTask task, UserFileSystemContext fileSystemContext)
        {
            // A task without properties is logged and not stored at all, since the properties
            // decide which file it belongs in.
            if (task.Properties == null)
            {
                ZeroPenaltyLogger.ZPError(_logger, () => "An invalid task is reported with no properties.");
                return false;
            }

            // Record Property ----------------------------
            string xmlFile = task.Properties.State.IsLocalTask()
                                 ? fileSystemContext.UserLocalTaskPropertiesFileFullPath
                                 : fileSystemContext.UserRemoteTaskPropertiesFileFullPath;

            // The result of the property insert is not checked; only the task insert decides what
            // this method returns.
            RepositoryTableFactory.CreateOrGetObjectRepositoryTable().InsertObjectProperties(xmlFile,
                                                                           task.Properties,
                                                                           false);

            IScheduleTaskRepositoryTable taskRepo =
                RepositoryTableFactory.CreateOrGetScheduleTaskTable();
            // New tasks go to the pending file, while delete and update act on the working file,
            // which is a separate path.
            string pendingPath = fileSystemContext.UserPendingTaskFileFullPath;
            return taskRepo.InsertScheduleTask(pendingPath, task);
        }

        /// <summary>
        /// When Properties is null the property removal is skipped, but the task is still deleted
        /// from the working file.
        /// </summary>
        public static bool DeleteScheduleTask(this ScheduleTask task, UserFileSystemContext fileSystemContext)
        {
            IScheduleTaskRepositoryTable taskRepo =
                RepositoryTableFactory.CreateOrGetScheduleTaskTable();

            //Remove property
            if (task.Properties != null)
            {
                string xmlFile = task.Properties.State.IsLocalTask()
                    ? fileSystemContext.UserLocalTaskPropertiesFileFullPath
                    : fileSystemContext.UserRemoteTaskPropertiesFileFullPath;
                RepositoryTableFactory.CreateOrGetObjectRepositoryTable().DeleteObjectProperties(
                                                                                  xmlFile,
                                                                                  task.Properties,
                                                                                  false);
            }

            string taskPath = fileSystemContext.WorkingTaskFileFullPath;
            return taskRepo.DeleteScheduleTask(taskPath, task);
        }

        public static bool UpdateScheduleTask(this ScheduleTask task, UserFileSystemContext fileSystemContext)
        {
            IScheduleTaskRepositoryTable taskRepo =
                RepositoryTableFactory.CreateOrGetScheduleTaskTable();

            string taskPath = fileSystemContext.WorkingTaskFileFullPath;
            return taskRepo.UpdateScheduleTask(taskPath, task);
        }

        /// <summary>
        /// Loads every TaskProperty from the given file and returns the first whose UId matches the
        /// task's PropertyUId ignoring case, or null when none matches.
        /// </summary>
        public static TaskProperty GetObjectProperties(this ScheduleTask task, string xmlFile)
        {
            return
                RepositoryTableFactory.CreateOrGetObjectRepositoryTable().LoadObjectProperties<TaskProperty>(
                                                                                              xmlFile, false)
                                      .Where(
                                             x =>
                                             string.Equals(
                                                           x.UId,
                                                           task.PropertyUId,
                                                           System.StringComparison.CurrentCultureIgnoreCase)).
                    FirstOrDefault();
        }
    }
}
