/*
 * Checks that actions in the local synced folder reach the server. Holds looks a path up on the
 * server and compares its size, and also its content unless the size is zero. Run starts an
 * external program and waits for it, so the change comes from outside the client. Transfer
 * bypasses the server: it points Environments at an HttpListener on a free loopback port, records
 * each request, and drives FileTransfer or FileTransferV2 over a temporary file. The session tests
 * cover new, ignored, changed, renamed and deleted items, a new folder tree, and a name already
 * taken on the server.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CyleNo.Connector.Model;
using CyleNo.SDK;
using CyleNo.WinApp.BLL.Operations;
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
            // Content is not fetched for an empty file; a zero size alone decides.
            return file != null && file.Size == bytes.Length && (bytes.Length == 0 || session.Content(path).SequenceEqual(bytes));
        }

        // Another program than the client, as a user's tools are (Mono renames files with rename(2) only so).
        private static void Run(string command, params string[] args)
        {
            // Each argument is wrapped in double quotes so a path with spaces stays one argument,
            // and WaitForExit makes the change complete before the test goes on.
            using (var process = Process.Start(new ProcessStartInfo(command, string.Join(" ", args.Select(x => "\"" + x + "\""))) { UseShellExecute = false }))
                process.WaitForExit();
        }

        /// <summary>
        /// Sends the bytes through an uploader to a listener in the server's place, which keeps each
        /// request's content type, Content-Range and body and answers with transfer id "x".
        /// </summary>
        private static List<Tuple<string, string, string>> Transfer(byte[] bytes, bool second, out string successId)
        {
            // Binding to port 0 and reading LocalEndpoint finds a free port; the listener is
            // stopped again so HttpListener can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Environments.FILESYS_HOST_URL = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var received = new List<Tuple<string, string, string>>();
            var listener = new HttpListener();
            listener.Prefixes.Add(Environments.FILESYS_HOST_URL + "/");
            listener.Start();
            // The loop answers every request with a files list whose name is x; once listener.Stop
            // runs, GetContext throws and the catch ends the loop.
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        var body = new MemoryStream();
                        context.Request.InputStream.CopyTo(body);
                        // Each entry keeps the content type, the Content-Range header and the body
                        // as text, so the tests can compare them as strings.
                        received.Add(Tuple.Create(context.Request.ContentType, context.Request.Headers["Content-Range"], Encoding.GetEncoding(28591).GetString(body.ToArray())));
                        var answer = Bytes("{\"files\":[{\"name\":\"x\"}]}");
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            });

            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes);
            using (var fs = File.OpenRead(path))
            {
                var fields = new NameValueCollection { { "target", "w0_1" } };
                if (second)
                {
                    var transfer = new FileTransferV2(new FileInfo(path), fs, fields, new OAuth("id", "secret"));
                    transfer.Start();
                    successId = transfer.SuccessId;
                }
                else
                {
                    var transfer = new FileTransfer(new FileInfo(path), fs, fields, new OAuth("id", "secret"));
                    transfer.Start();
                    successId = transfer.SuccessId;
                }
            }
            // The listener stops only after Start has returned, so every request of the transfer
            // has been recorded.
            listener.Stop();
            File.Delete(path);
            return received;
        }

        [Fact]
        public void UploadersSendClosedBodiesInclusiveRangesAndEmptyFiles()
        {
            string id;
            var small = Transfer(Bytes("ABC"), false, out id).Single();
            // The boundary is read from the multipart content type; the body must end with the
            // file bytes, CRLF, and the boundary closed by two dashes and CRLF.
            var boundary = small.Item1.Substring(small.Item1.IndexOf("boundary=") + 9);
            Assert.EndsWith("\r\nContent-Type: application/octet-stream\r\n\r\nABC\r\n--" + boundary + "--\r\n", small.Item3);

            // 20971521 is 20 × 1024 × 1024 + 1 bytes. The first range covers bytes 0 to 20971519,
            // and the second covers only the last byte, 20971520. Both ends are inclusive.
            Assert.Equal(new[] { "bytes 0-20971519/20971521", "bytes 20971520-20971520/20971521" },
                Transfer(new byte[20971521], false, out id).Select(x => x.Item2));

            // An empty file sent through FileTransferV2 must still reach the listener and give the
            // success id x.
            Transfer(new byte[0], true, out id);
            Assert.Equal("x", id);
        }

        [Fact]
        public void NewFilesArriveWholeButIgnoredOnesStayLocal()
        {
            using (var session = new ClientSession())
            {
                // 20 MiB plus 4096 bytes is past the 20971520-byte split seen above, so this file
                // goes in more than one range; the fixed seed keeps its bytes repeatable.
                var big = new byte[20 * 1024 * 1024 + 4096];
                new Random(7).NextBytes(big);
                session.PutLocally("big.bin", big);
                session.PutLocally("a.txt", Bytes("some text"));
                session.PutLocally("empty.txt", new byte[0]);
                session.PutLocally("notes.tmp", Bytes("ignore list"));
                session.PutLocally("part.cytmp", Bytes("client's own"));

                ClientSession.WaitUntil(() => Holds(session, "/cyleno/a.txt", Bytes("some text")) &&
                    Holds(session, "/cyleno/empty.txt", new byte[0]) && Holds(session, "/cyleno/big.bin", big), 120);
                // These are checked only after the other files have arrived, so the ignored files
                // had time to be uploaded if they were going to be.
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
                // The server id is kept to show that the change updates the same file rather than
                // creating a new one.
                var id = session.Find("/cyleno/a.txt").Id;

                var temp = Path.GetTempFileName();
                File.WriteAllBytes(temp, Bytes("second, longer"));
                // cp overwrites the file in place from outside the client, the way another tool
                // would change it.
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

                // mv renames each item from outside the client; the asserts then need the same ids
                // under the new names and nothing under the old ones.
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
                // The folder is deleted recursively with its file, and the server must lose the
                // folder entry as well.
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
                // While the client is stopped, both copies of plan.txt come into being with
                // different bytes, so the clash is met at start.
                session.Stop();
                session.PutOnServer("/cyleno", "plan.txt", Bytes("the server's"));
                session.PutLocally("plan.txt", Bytes("mine, other bytes"));
                session.Start();

                // The local copy arrives as my-plan.txt, and the server's plan.txt keeps its own
                // bytes.
                ClientSession.WaitUntil(() => Holds(session, "/cyleno/my-plan.txt", Bytes("mine, other bytes")));
                Assert.True(Holds(session, "/cyleno/plan.txt", Bytes("the server's")));
            }
        }
    }
}
