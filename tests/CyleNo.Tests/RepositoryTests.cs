/*
 * Tests the repository tables that persist schedule tasks and their properties in files, writing
 * local and remote properties and reading them back. It also checks that a ".nx" name yields the
 * freed-up state. Finally it checks that the scheduling center drops a task that has reached the
 * configured attempt limit while keeping and retrying a fresh one. Each test works in its own temp
 * folder, which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using CyleNo.WinApp.BLL;
using CyleNo.WinApp.BLL.Extensions;
using CyleNo.WinApp.BLL.Persistent;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;
using Xunit;

namespace CyleNo.Tests
{
    public class RepositoryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cyleno-repo-" + Guid.NewGuid().ToString("N"));

        public RepositoryTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void TaskAndItsLocalPropertyAreWrittenAndReadBack()
        {
            string propFile = Path.Combine(_dir, "props.xml");
            string taskFile = Path.Combine(_dir, "tasks.xml");
            // The old name "old.txt" is read back later as the property's GlobalHash.
            var task = new ScheduleTask(PropertyFactory.MakeLocallyRenamedItemProp("new.txt", "old.txt", "\\cyleno\\docs", false));
            task.Attempts = 3;
            task.LastError = ScheduleTask.ErrorCode.ServerBusy;
            // The property and the task go to separate files, linked through task.PropertyUId,
            // which GetObjectProperties uses to find the property again.
            RepositoryTableFactory.CreateOrGetObjectRepositoryTable().InsertObjectProperties(propFile, task.Properties);
            RepositoryTableFactory.CreateOrGetScheduleTaskTable().InsertScheduleTask(taskFile, task);

            var loaded = RepositoryTableFactory.CreateOrGetScheduleTaskTable().LoadScheduleTask(taskFile).Single();
            Assert.Equal(task.UId, loaded.UId);
            Assert.Equal(ObjectState.LocallyRenamed, loaded.State);
            Assert.Equal(3, loaded.Attempts);
            Assert.Equal(ScheduleTask.ErrorCode.ServerBusy, loaded.LastError);
            // CreatedOn must survive the write and read exactly, not merely to the second.
            Assert.Equal(task.CreatedOn, loaded.CreatedOn);

            var prop = Assert.IsType<LocalTaskProperty>(loaded.GetObjectProperties(propFile));
            Assert.Equal(task.PropertyUId, prop.UId);
            Assert.Equal("new.txt", prop.Name);
            Assert.Equal("old.txt", prop.GlobalHash);
            Assert.Equal("\\cyleno\\docs", prop.Path);
            Assert.Equal(ObjectState.LocallyRenamed, prop.State);
        }

        [Fact]
        public void RemotePropertyIsReadBackAsRemote()
        {
            string propFile = Path.Combine(_dir, "remote.xml");
            // Stored through the base type, it must still load as RemoteTaskProperty with state
            // RemotelyDeleted and every value asserted below unchanged.
            var sent = new RemoteTaskProperty(7, "h7", 1, "h1", "a.txt", "\\cyleno", 42, false, "blob", 9, false, true);
            RepositoryTableFactory.CreateOrGetObjectRepositoryTable().InsertObjectProperties(propFile, sent);

            var prop = Assert.IsType<RemoteTaskProperty>(
                RepositoryTableFactory.CreateOrGetObjectRepositoryTable().LoadObjectProperties<TaskProperty>(propFile).Single());
            Assert.Equal(ObjectState.RemotelyDeleted, prop.State);
            Assert.Equal(new object[] { 7L, "h7", 1L, "h1", 42L, "blob", 9L, true },
                new object[] { prop.GlobalId, prop.GlobalHash, prop.GlobalPId, prop.GlobalPHash, prop.Size, prop.BlobId, prop.Revision, prop.IsSharedViaSharelink });
        }

        [Fact]
        public void PlaceholderIsFreedUpNotModified()
        {
            // Only the ".nx" suffix differs between these calls, and it turns a modification into
            // LocallyFreedup.
            Assert.Equal(ObjectState.LocallyFreedup, PropertyFactory.MakeLocallyModifiedItemProp("a.txt.nx", "\\cyleno", false).State);
            Assert.Equal(ObjectState.LocallyModified, PropertyFactory.MakeLocallyModifiedItemProp("a.txt", "\\cyleno", false).State);
        }

        [Fact]
        public void SchedulerCenterDropsATaskPastMaximalAttempts()
        {
            // Keeps the ping and poll intervals and sets the third value to 2, the same count the
            // worn task starts with below.
            Configurations.Instance.ConfigureBehavior(Configurations.Instance.PingInterval, Configurations.Instance.PollInterval, 2);
            var fileSystemContext = (UserFileSystemContext)Activator.CreateInstance(typeof(UserFileSystemContext), true);
            // Only the two file paths the scheduler touches are set, through their property
            // setters by reflection.
            foreach (var name in new[] { "WorkingTaskFileFullPath", "UserLocalTaskPropertiesFileFullPath" })
            {
                typeof(UserFileSystemContext).GetProperty(name).SetValue(fileSystemContext, Path.Combine(_dir, name + ".xml"));
            }
            // Built through the non-public constructor with only the file-system context and a
            // metrics object; the other arguments are null.
            var session = (UserSessionContext)Activator.CreateInstance(typeof(UserSessionContext),
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null,
                new object[] { null, fileSystemContext, null, Activator.CreateInstance(typeof(UserSyncMetrics), true), null }, null);
            var repo = RepositoryTableFactory.CreateOrGetScheduleTaskTable();
            var worn = new ScheduleTask(PropertyFactory.MakeLocallyAddedEventProp("worn.txt", "\\cyleno", false)) { Attempts = 2 };
            var fresh = new ScheduleTask(PropertyFactory.MakeLocallyAddedEventProp("fresh.txt", "\\cyleno", false));
            foreach (var task in new[] { worn, fresh })
            {
                RepositoryTableFactory.CreateOrGetObjectRepositoryTable().InsertObjectProperties(fileSystemContext.UserLocalTaskPropertiesFileFullPath, task.Properties);
                repo.InsertScheduleTask(fileSystemContext.WorkingTaskFileFullPath, task);
                session.TaskSchedulingCenter.DoWork(task);
            }

            // Afterwards only the fresh task remains, with Attempts raised from 0 to 1, and its
            // property is the only one left, so the worn task's property was removed along with
            // it.
            var left = repo.LoadScheduleTask(fileSystemContext.WorkingTaskFileFullPath).Single();
            Assert.Equal(fresh.UId, left.UId);
            Assert.Equal(1, left.Attempts);
            Assert.Equal(fresh.PropertyUId, RepositoryTableFactory.CreateOrGetObjectRepositoryTable()
                .LoadObjectProperties<TaskProperty>(fileSystemContext.UserLocalTaskPropertiesFileFullPath).Single().UId);
            // The retry left the delay worker with pending work, so it is no longer idle.
            Assert.False(session.TaskSchedulingDelayWorker.IsIdle);
        }
    }
}
