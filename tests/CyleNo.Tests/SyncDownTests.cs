/*
 * Checks that changes made in the server's store reach the local synced folder. Holds compares a
 * local file's bytes, and Uploaded checks the server's copy of a one-byte file. Poll sets
 * StartPollerEvent and then waits for the expected local bytes. The tests cover a first full
 * download, polled additions and edits that are not fetched again after a restart, deletions, a
 * server-side rename with its notification, and local items made while the client was stopped.
 * BLLSettings is static, so tests that change it restore it in finally.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CyleNo.WinApp.BLL.BLLSetting;
using CyleNo.WinApp.BLL.Extensions;
using CyleNo.WinApp.BLL.Persistent;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;
using Xunit;

namespace CyleNo.Tests
{
    /// <summary>
    /// Server to local (issue 8): changes made in the stand-in's store reach the synced folder.
    /// </summary>
    public class SyncDownTests
    {
        private static bool Holds(ClientSession session, string relativePath, byte[] bytes)
        {
            var path = Path.Combine(session.Root, relativePath);
            // Exists is checked first, so a missing file counts as not yet synced instead of
            // throwing.
            return File.Exists(path) && File.ReadAllBytes(path).SequenceEqual(bytes);
        }

        private static bool Uploaded(ClientSession session, string path, byte value)
        {
            var found = session.Find(path);
            // Only one-byte files fit this check: Size must be 1 and the first content byte must
            // equal value.
            return found != null && found.Size == 1 && session.Content(path)[0] == value;
        }

        private static void Poll(ClientSession session, string relativePath, byte[] bytes)
        {
            // The poller is signalled before the wait, so the poll runs and the wait then covers
            // the download.
            session.Work.SessionContext.StartPollerEvent.Set();
            ClientSession.WaitUntil(() => Holds(session, relativePath, bytes));
        }

        [Fact]
        public void FirstStartDownloadsTheWholeTree()
        {
            using (var session = new ClientSession(false))
            {
                var docs = session.Store.Make(session.Store.Root().Hash, "docs", true);
                session.Store.Make(docs.Hash, "sub", true);
                session.PutOnServer("/cyleno", "top.txt", new byte[] { 1, 2 });
                session.PutOnServer("/cyleno/docs", "a.txt", new byte[] { 3 });
                // A 70000-byte file in a nested folder and an empty file cover a larger body,
                // depth and a zero-length body in one download.
                session.PutOnServer("/cyleno/docs/sub", "b.bin", new byte[70000]);
                session.PutOnServer("/cyleno/docs", "empty.txt", new byte[0]);

                session.Start();
                ClientSession.WaitUntil(() => Holds(session, "top.txt", new byte[] { 1, 2 }) && Holds(session, "docs/a.txt", new byte[] { 3 })
                    && Holds(session, "docs/sub/b.bin", new byte[70000]) && Holds(session, "docs/empty.txt", new byte[0]));
                ClientSession.WaitUntil(() => session.Work.SessionContext.InstanceContext.ServerRevision == session.Store.Revision);
                // The revision is looked for as an element's text between > and <, read only after
                // the revisions match.
                Assert.Contains(">" + session.Store.Revision + "<", File.ReadAllText(Path.Combine(session.UserFolder, "meta", "syncstatus.xml")));

                // A full download counts a file whose download is still pending as alive on the server.
                var context = session.Work.SessionContext.FileSystemContext;
                var repo = RepositoryTableFactory.CreateOrGetObjectRepositoryTable();
                // A pending remote task for top.txt is stored before DownloadEntireSystem runs;
                // the full download must then treat that file as alive and mark no entry
                // RemotelyDeleted.
                repo.InsertObjectProperties(context.UserRemoteTaskPropertiesFileFullPath, session.Find("/cyleno/top.txt").MakeProperties(context));
                session.Work.SessionContext.Command.DownloadEntireSystem();
                Assert.DoesNotContain(repo.LoadObjectProperties<ObjectProperties>(context.UserRemoteTaskPropertiesFileFullPath), x => x.State == ObjectState.RemotelyDeleted);
            }
        }

        [Fact]
        public void AddedAndChangedFilesAreDownloadedOnPollAndNotAgainAfterRestart()
        {
            using (var session = new ClientSession())
            {
                var file = session.PutOnServer("/cyleno", "new.txt", new byte[] { 1 });
                Poll(session, "new.txt", new byte[] { 1 });

                var transferId = session.Store.Upload("uplTheFile", file.Hash, new byte[] { 2, 2 }, 0, 2);
                // The new content is uploaded first, and Edit then points the file at that
                // transfer with size 2, giving a changed file for the next poll.
                session.Store.Edit(file.Hash, 2, transferId);
                Poll(session, "new.txt", new byte[] { 2, 2 });
                var instance = session.Work.SessionContext.InstanceContext;
                // Waiting until the local revision reaches the store's means the restart below
                // begins from a fully recorded state.
                ClientSession.WaitUntil(() => instance.LocalRevision == session.Store.Revision);

                // The write time taken before the restart is how a second download would show: any
                // rewrite changes it.
                var written = File.GetLastWriteTimeUtc(Path.Combine(session.Root, "new.txt"));
                session.Stop();
                session.Start();
                // The local revision must survive Stop and Start rather than be reset.
                Assert.Equal(session.Store.Revision, session.Work.SessionContext.InstanceContext.LocalRevision);
                session.Work.SessionContext.StartPollerEvent.Set();
                // When nothing should happen there is no state to wait for, so a fixed five-second
                // sleep gives the poll time to act.
                Thread.Sleep(5000);
                Assert.Equal(written, File.GetLastWriteTimeUtc(Path.Combine(session.Root, "new.txt")));
            }
        }

        [Fact]
        public void FilesAndFoldersDeletedOnServerAreRemovedLocally()
        {
            // With the setting off, server deletions remove local items; finally puts back true
            // because the setting is static and shared with other tests.
            BLLSettings.KeepServerDeletedItem = false;
            try
            {
                using (var session = new ClientSession(false))
                {
                    var gone = session.Store.Make(session.Store.Root().Hash, "gone", true);
                    session.PutOnServer("/cyleno/gone", "in.txt", new byte[] { 1 });
                    var file = session.PutOnServer("/cyleno", "del.txt", new byte[] { 2 });
                    session.Start();
                    ClientSession.WaitUntil(() => Holds(session, "gone/in.txt", new byte[] { 1 }) && Holds(session, "del.txt", new byte[] { 2 }));

                    session.Store.Remove(file.Hash);
                    // Removing the folder also takes in.txt, so the local directory must vanish as
                    // a whole.
                    session.Store.Remove(gone.Hash);
                    session.Work.SessionContext.StartPollerEvent.Set();
                    ClientSession.WaitUntil(() => !File.Exists(Path.Combine(session.Root, "del.txt")) && !Directory.Exists(Path.Combine(session.Root, "gone")));
                }
            }
            finally
            {
                BLLSettings.KeepServerDeletedItem = true;
            }
        }

        [Fact]
        public void FileRenamedOnServerGetsTheNewNameAndTheUserIsTold()
        {
            var notices = new List<string>();
            // The handler collects each notification's text; the rename check below matches one
            // entry exactly.
            WorkContext.NotificationService.Subscribe((s, notification) => notices.Add(notification.ToString()));
            BLLSettings.KeepServerDeletedItem = false;
            try
            {
                using (var session = new ClientSession())
                {
                    var file = session.PutOnServer("/cyleno", "old.txt", new byte[] { 7 });
                    Poll(session, "old.txt", new byte[] { 7 });

                    session.Store.Rename(file.Hash, "renamed.txt");
                    Poll(session, "renamed.txt", new byte[] { 7 });
                    // The new name appearing is not enough; the old file must also be gone rather
                    // than left as a copy.
                    ClientSession.WaitUntil(() => !File.Exists(Path.Combine(session.Root, "old.txt")));
                    Assert.Contains("old.txt has been renamed on CyleNo", notices);
                }
            }
            finally
            {
                BLLSettings.KeepServerDeletedItem = true;
            }
        }

        [Fact]
        public void ItemsMadeWhileStoppedAreUploadedAtStart()
        {
            using (var session = new ClientSession())
            {
                // Waiting for the local revision first means nothing is still in flight when the
                // client stops.
                ClientSession.WaitUntil(() => session.Work.SessionContext.InstanceContext.LocalRevision == session.Store.Revision);
                session.Stop();
                File.WriteAllBytes(Path.Combine(session.Root, "off.txt"), new byte[] { 4 });
                Directory.CreateDirectory(Path.Combine(session.Root, "offdir", "deep"));
                File.WriteAllBytes(Path.Combine(session.Root, "offdir", "deep", "in.txt"), new byte[] { 5 });

                // The start's scan walks every folder; the folder monitor alone would reach one
                // level further every 30 s.
                session.Start();
                // Both the top-level file and the file two folders down must be on the server
                // within 25 seconds.
                ClientSession.WaitUntil(() => Uploaded(session, "/cyleno/off.txt", 4) && Uploaded(session, "/cyleno/offdir/deep/in.txt", 5), 25);
            }
        }
    }
}
