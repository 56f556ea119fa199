using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using CyleNo.Connector.Model;
using Xunit;

namespace CyleNo.Tests
{
    /// <summary>
    /// Local to server (issue 7): what a user does in the synced folder reaches the stand-in.
    /// </summary>
    public class SyncUpTests
    {
        private static byte[] Bytes(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        private static bool Holds(ClientSession session, string path, byte[] bytes)
        {
            var file = session.Find(path) as FileModel;
            return file != null && file.Size == bytes.Length && (bytes.Length == 0 || session.Content(path).SequenceEqual(bytes));
        }

        // Another program than the client, as a user's tools are (Mono renames files with rename(2) only so).
        private static void Run(string command, params string[] args)
        {
            using (var process = Process.Start(new ProcessStartInfo(command, string.Join(" ", args.Select(x => "\"" + x + "\""))) { UseShellExecute = false }))
                process.WaitForExit();
        }

        [Fact]
        public void NewFilesArriveWholeButIgnoredOnesStayLocal()
        {
            using (var session = new ClientSession())
            {
                var big = new byte[20 * 1024 * 1024 + 4096];
                new Random(7).NextBytes(big);
                session.PutLocally("big.bin", big);
                session.PutLocally("a.txt", Bytes("some text"));
                session.PutLocally("empty.txt", new byte[0]);
                session.PutLocally("notes.tmp", Bytes("ignore list"));
                session.PutLocally("part.cytmp", Bytes("client's own"));

                ClientSession.WaitUntil(() => Holds(session, "/cyleno/a.txt", Bytes("some text")) &&
                    Holds(session, "/cyleno/empty.txt", new byte[0]) && Holds(session, "/cyleno/big.bin", big), 120);
                Assert.Null(session.Find("/cyleno/notes.tmp"));
                Assert.Null(session.Find("/cyleno/part.cytmp"));
            }
        }

        [Fact]
        public void ChangedFileReplacesTheServersContent()
        {
            using (var session = new ClientSession())
            {
                var path = session.PutLocally("a.txt", Bytes("first"));
                ClientSession.WaitUntil(() => Holds(session, "/cyleno/a.txt", Bytes("first")));
                var id = session.Find("/cyleno/a.txt").Id;

                var temp = Path.GetTempFileName();
                File.WriteAllBytes(temp, Bytes("second, longer"));
                Run("cp", temp, path);
                File.Delete(temp);
                ClientSession.WaitUntil(() => Holds(session, "/cyleno/a.txt", Bytes("second, longer")));
                Assert.Equal(id, session.Find("/cyleno/a.txt").Id);
            }
        }

        [Fact]
        public void RenamedFileAndFolderKeepTheirIds()
        {
            using (var session = new ClientSession())
            {
                Directory.CreateDirectory(Path.Combine(session.Root, "dir"));
                var file = session.PutLocally("f.txt", Bytes("f"));
                ClientSession.WaitUntil(() => session.Find("/cyleno/dir") != null && Holds(session, "/cyleno/f.txt", Bytes("f")));
                var fileId = session.Find("/cyleno/f.txt").Id;
                var dirId = session.Find("/cyleno/dir").Id;

                Run("mv", file, Path.Combine(session.Root, "g.txt"));
                Run("mv", Path.Combine(session.Root, "dir"), Path.Combine(session.Root, "folder"));
                ClientSession.WaitUntil(() => session.Find("/cyleno/g.txt") != null && session.Find("/cyleno/folder") != null);
                Assert.Equal(fileId, session.Find("/cyleno/g.txt").Id);
                Assert.Equal(dirId, session.Find("/cyleno/folder").Id);
                Assert.Null(session.Find("/cyleno/f.txt"));
                Assert.Null(session.Find("/cyleno/dir"));
            }
        }

        [Fact]
        public void DeletedFileAndFolderAreRemoved()
        {
            using (var session = new ClientSession())
            {
                var dir = Directory.CreateDirectory(Path.Combine(session.Root, "dir")).FullName;
                var file = session.PutLocally("f.txt", Bytes("f"));
                session.PutLocally("dir/in.txt", Bytes("in"));
                ClientSession.WaitUntil(() => Holds(session, "/cyleno/f.txt", Bytes("f")) && Holds(session, "/cyleno/dir/in.txt", Bytes("in")));

                File.Delete(file);
                Directory.Delete(dir, true);
                ClientSession.WaitUntil(() => session.Find("/cyleno/f.txt") == null && session.Find("/cyleno/dir") == null);
            }
        }

        [Fact]
        public void NewFolderTreeArrivesWithItsFiles()
        {
            using (var session = new ClientSession())
            {
                Directory.CreateDirectory(Path.Combine(session.Root, "new", "inner"));
                session.PutLocally("new/a.txt", Bytes("a"));
                session.PutLocally("new/inner/b.txt", Bytes("b"));

                // Files the watcher missed in a new folder come with its rescan, about 30 s per level.
                ClientSession.WaitUntil(() => Holds(session, "/cyleno/new/a.txt", Bytes("a")) &&
                    Holds(session, "/cyleno/new/inner/b.txt", Bytes("b")), 120);
            }
        }

        [Fact]
        public void NameTakenOnServerKeepsBothCopies()
        {
            using (var session = new ClientSession())
            {
                session.Stop();
                session.PutOnServer("/cyleno", "plan.txt", Bytes("the server's"));
                session.PutLocally("plan.txt", Bytes("mine, other bytes"));
                session.Start();

                ClientSession.WaitUntil(() => Holds(session, "/cyleno/my-plan.txt", Bytes("mine, other bytes")));
                Assert.True(Holds(session, "/cyleno/plan.txt", Bytes("the server's")));
            }
        }
    }
}
