using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyleNo.Connector.Request;
using CyleNo.Connector.Model;
using CyleNo.WinApp.BLL.Events;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;
using CyleNoServer;
using Xunit;

namespace CyleNo.Tests
{
    /// <summary>
    /// The account jobs of issue 9 through 004's own code against the server stand-in.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Filled by event handlers on client threads, so every read and write locks the list
        /// itself.
        /// </summary>
        private static readonly List<string> Seen = new List<string>();
        private static readonly List<AppState> States = new List<AppState>();

        static AccountTests()
        {
            WorkContext.NotificationService.activityEventHandler += (s, n) => { lock (Seen) Seen.Add(n.ToString()); };
            WorkContext.AppStatusService.activityEventHandler += (s, state) => { lock (States) States.Add(state); };
        }

        /// <summary>
        /// Counts exact matches among all notifications since the last clear, so a wait can demand
        /// exactly one.
        /// </summary>
        private static int Count(string text)
        {
            lock (Seen) return Seen.Count(x => x == text);
        }

        [Fact]
        public void ProfileAndPlanFiguresFollowTheServer()
        {
            using (var session = new ClientSession(false))
            {
                // 5 << 20 is 5,242,880 bytes; the metrics below report it as usage 5 with one file
                // and no folder.
                session.PutOnServer("/cyleno", "five.bin", new byte[5 << 20]);
                session.Start();
                var context = session.Work.SessionContext;
                var profile = WorkContext.ResolveUserProfile(context.Client);
                Assert.Equal(session.Email, profile.Item1);
                Assert.Equal(session.Store.UserId, profile.Item2);
                Assert.Equal(session.Store.UserGuid, profile.Item3);
                var metrics = context.SyncMetric;
                // The order is capacity, usage, files, folders; 2048 is 2 × 1024, matching the
                // 1024 asserted later for a capacity of 1.
                Assert.Equal(new long[] { 2048, 5, 1, 0 }, new long[] { metrics.PlanCapacity, metrics.UsageAmount, metrics.ServerFileCounter, metrics.ServerFolderCounter });

                // A poll reads the capacity and the plan in two requests, so the plan changes only
                // once a poll that began after the capacity changed has ended: its new folder shows it.
                Action<int, string, int> changePlan = (capacity, plan, folders) =>
                {
                    // The folder named after the plan raises ServerFolderCounter to the given
                    // count, 1 on the first call and 2 on the second, and waiting for that count
                    // proves that a poll started after the capacity change has finished.
                    session.Store.CapacityInGig = capacity;
                    session.Store.Make(session.Store.Root().Hash, plan, true);
                    context.StartPollerEvent.Set();
                    ClientSession.WaitUntil(() => metrics.ServerFolderCounter == folders);
                    session.Store.Plan = plan;
                    context.StartPollerEvent.Set();
                };
                changePlan(1, "Small", 1);
                // Waits until the Small notice has come exactly once and the capacity has left
                // 2048.
                ClientSession.WaitUntil(() => Count("User plan has been updated to Small") == 1 && metrics.PlanCapacity != 2048);
                Assert.Equal(1024, metrics.PlanCapacity);
                Assert.False(metrics.IsStorageFull);

                // Capacity 0 gives PlanCapacity 0, which must mark storage as full.
                changePlan(0, "Closed", 2);
                ClientSession.WaitUntil(() => Count("User plan has been updated to Closed") == 1 && metrics.PlanCapacity == 0);
                Assert.True(metrics.IsStorageFull);
            }
        }

        [Fact]
        public void GroupJoinedOrLeftIsToldOnce()
        {
            using (var session = new ClientSession(false))
            {
                // Set before Start, so the first sync already knows group 7; the clear below drops
                // any notices from that start.
                session.Store.SetGroups(new[] { new Group { Id = 7, Name = "alpha" } });
                session.Start();
                var context = session.Work.SessionContext;
                Assert.Equal(new[] { 7 }, context.FileSystemContext.GroupMetadata.Select(x => x.Id));

                lock (Seen) Seen.Clear();
                session.Store.SetGroups(new[] { new Group { Id = 8, Name = "beta" } });
                context.StartPollerEvent.Set();
                ClientSession.WaitUntil(() => Count("You have joined group beta") == 1 && Count("You have left group alpha") == 1);

                // A later poll, seen through the change it brings down, tells neither again.
                session.PutOnServer("/cyleno", "later.txt", new byte[] { 1 });
                context.StartPollerEvent.Set();
                // Catching up to the store's revision shows that a later poll has ended, so the
                // exact, ordered two-item Seen proves neither notice repeated.
                ClientSession.WaitUntil(() => context.InstanceContext.ServerRevision == session.Store.Revision);
                Assert.Equal(new[] { "You have joined group beta", "You have left group alpha" }, Seen);
                Assert.Equal(new[] { 8 }, context.FileSystemContext.GroupMetadata.Select(x => x.Id));

                // The group and share-link revisions are set on different threads at once.
                var instance = context.InstanceContext;
                // Each task does 100 read-then-write increments; WaitAll returns false after 30000
                // ms if either is still blocked, so the test checks only that the two setters
                // finish together, not the final values.
                var setters = new[]
                {
                    Task.Run(() => { for (var i = 0; i < 100; i++) instance.GroupRevision = instance.GroupRevision + 1; }),
                    Task.Run(() => { for (var i = 0; i < 100; i++) instance.SharelinkRevision = instance.SharelinkRevision + 1; })
                };
                Assert.True(Task.WaitAll(setters, 30000));
            }
        }

        [Fact]
        public void ShareLinkIsCreatedChangedAndRemoved()
        {
            using (var session = new ClientSession())
            {
                var file = session.PutOnServer("/cyleno", "shared.txt", new byte[] { 1 });
                ClientSession.WaitUntil(() => File.Exists(Path.Combine(session.Root, "shared.txt")));
                var context = session.Work.SessionContext;
                var commands = context.Command;
                var from = session.Store.Revision;
                // Reads the share-link changes for the whole root; Single throws unless there is
                // exactly one link.
                Func<SharelinkProperty> link = () => session.Store.Changes(new GetChangeArgs { target = session.Store.Root().Hash }).SharelinkChangeSet.Single();

                Assert.NotNull(commands.SyncCreateSharelinkToServer(file.Hash, 1, "pw"));
                Assert.True(session.Find("/cyleno/shared.txt").IsShared);
                // Syncing from the revision before the link was made must bring the new link down
                // with its ShareInfo.
                var feed = context.Client.FileApi.Sync(session.Store.Root().Hash, from, 0);
                Assert.NotNull(feed.GetUpdatedSharelink().Single(x => x.Hash == file.Hash).ShareInfo);
                context.StartPollerEvent.Set();
                // Equal share-link revisions show that the poller has taken in the new link.
                ClientSession.WaitUntil(() => context.InstanceContext.SharelinkRevision == feed.SharelinkRevisionID);

                Assert.NotNull(commands.SyncUpdateSharelinkToServer(file.Hash, 2, "new"));
                Assert.Equal(2, link().Permission);
#pragma warning disable 612
                Assert.NotNull(commands.SyncUpdateSharelinkPermissionToServer(file.Hash, 3));
                Assert.NotNull(commands.SyncUpdateSharelinkPasswordToServer(file.Hash, "other"));
#pragma warning restore 612
                // The later password-only update leaves the permission at 3.
                Assert.Equal(3, link().Permission);

                Assert.True(commands.SyncRemoveSharelinkToServer(file.Hash));
                Assert.False(session.Find("/cyleno/shared.txt").IsShared);
                // With the link gone, an update answers null and a second removal false.
                Assert.Null(commands.SyncUpdateSharelinkToServer(file.Hash, 2, null));
                Assert.False(commands.SyncRemoveSharelinkToServer(file.Hash));
            }
        }

        [Fact]
        public void StatusAndActivityFollowTheTasks()
        {
            using (var session = new ClientSession())
            {
                session.PutOnServer("/cyleno", "first.txt", new byte[] { 1 });
                // Waiting here lets first.txt finish before States is cleared, so only act.txt's
                // states are checked.
                ClientSession.WaitUntil(() => session.Work.SessionContext.InstanceContext.ServerRevision == session.Store.Revision);
                lock (States) States.Clear();
                session.PutOnServer("/cyleno", "act.txt", new byte[] { 1, 2 });
                session.Work.SessionContext.StartPollerEvent.Set();
                Func<ObjectProperties, bool> isIt = x => x.Name == "act.txt";
                ClientSession.WaitUntil(() => session.Work.SessionContext.InstanceContext.SyncActivityService.ActivityQueue.Cast<ObjectProperties>().Any(isIt));
                ClientSession.WaitUntil(() => { lock (States) return States.LastOrDefault() is Active; });
                WorkContext.AppStatusService.Enqueue(AppStateFactory.CreateActiveState(1));
                lock (States)
                {
                    Assert.Contains(States, x => x is Syncing && ((Syncing)x).RemainingDownload > 0);
                    Assert.True(((Active)States.Last()).Total > 0);
                    // Zip pairs each state with the one before it; for [Syncing, Active, Active]
                    // the pair (Active, Active) would fail, so no state may be reported twice in a
                    // row.
                    Assert.DoesNotContain(States.Skip(1).Zip(States, (next, previous) => next.Equals(previous)), x => x);
                }
                Assert.Contains("act.txt", File.ReadAllText(session.Work.SessionContext.FileSystemContext.UserActivityFileFullPath));

                // After a restart the activity queue must still hold act.txt, read back from the
                // activity file.
                session.Stop();
                session.Start();
                Assert.Contains(session.Work.SessionContext.InstanceContext.SyncActivityService.ActivityQueue.Cast<ObjectProperties>(), x => isIt(x));
            }
        }

        /// <summary>
        /// The process's unnamed threads: under Mono on Linux they keep the program's own name.
        /// </summary>
        private static string[] UnnamedThreads()
        {
            // /proc/self/comm holds the process name; a thread given its own name shows a
            // different comm, so matching threads are the unnamed ones.
            var name = File.ReadAllText("/proc/self/comm");
            return Directory.GetDirectories("/proc/self/task").Where(x =>
            {
                // A thread can exit between listing and reading, which makes the read fail; such a
                // thread is left out.
                try { return File.ReadAllText(x + "/comm") == name; }
                catch (IOException) { return false; }
            }).ToArray();
        }

        [Fact]
        public void StopAndLogoutEndTheSessionThreads()
        {
            using (var session = new ClientSession(false))
            {
                var before = UnnamedThreads();
                session.Start();
                // Thread ids that appear only after Start are taken as the session's threads.
                var sessionThreads = UnnamedThreads().Except(before).ToList();
                Assert.True(sessionThreads.Count >= 7);
                var pending = session.Work.SessionContext.FileSystemContext.UserPendingTaskFileFullPath;

                session.Stop();
                // All of those threads must be gone once the session stops.
                ClientSession.WaitUntil(() => !UnnamedThreads().Intersect(sessionThreads).Any(), 10);
                // Written after the stop; two seconds later it must not appear in the pending-task
                // file, so nothing still watches the folder.
                session.PutLocally("after.txt", new byte[] { 1 });
                Thread.Sleep(2000);
                Assert.DoesNotContain("after.txt", File.ReadAllText(pending));
            }
        }
    }
}
