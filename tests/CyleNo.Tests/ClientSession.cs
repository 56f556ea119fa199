using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using CyleNo.Connector.Model;
using CyleNo.Connector.Request;
using CyleNo.SDK;
using CyleNo.WinApp.BLL.Users;
using CyleNoServer;
using Xunit;

// The client's session, its settings and its services are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyleNo.Tests
{
    /// <summary>
    /// The server stand-in started in-process on a free loopback port, and the client started on it
    /// through the start program's own path, for one new lower-case account.
    /// </summary>
    public sealed class ClientSession : IDisposable
    {
        public const string Password = "secret";

        public readonly string Email = "t" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
        public readonly Server Server;
        public WorkContext Work { get; private set; }

        private readonly string _data = Path.Combine(Path.GetTempPath(), "cyleno-srv-" + Guid.NewGuid().ToString("N"));

        public ClientSession(bool start = true)
        {
            Server = new Server(0, _data, Email, Password);
            Server.Start();
            Environments.FILESYS_HOST_URL = Server.BaseUrl;
            Environments.FILESYS_API_ENDPOINT = Server.BaseUrl + "/signalr";
            WinApp.Program.Configure();
            if (start)
                Start();
        }

        public AccountStore Store
        {
            get { return Server.Store; }
        }

        public string UserFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), HttpUtility.UrlEncode(Email)); }
        }

        /// <summary>
        /// The synced folder, $HOME/(url-encoded e-mail)/cyleno.
        /// </summary>
        public string Root
        {
            get { return Path.Combine(UserFolder, "cyleno"); }
        }

        public void Start()
        {
            string error;
            Work = WinApp.Program.SignInAndStart(Email, Password, out error);
            Assert.True(Work != null, error);
        }

        public void Stop()
        {
            WinApp.Program.Stop(Work);
            Work = null;
        }

        /// <summary>
        /// The live item at a path such as "/cyleno/docs/a.txt" in the stand-in's store, or null.
        /// </summary>
        public ObjectModel Find(string path)
        {
            ObjectModel item = Store.Root();
            foreach (var name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Skip(1))
            {
                item = Store.List(new ListArgs { target = item.Hash }).SubItems.FirstOrDefault(x => x.Name == name);
                if (item == null)
                    return null;
            }
            return item;
        }

        public byte[] Content(string path)
        {
            var file = Find(path) as FileModel;
            return file == null ? null : File.ReadAllBytes(Store.ContentFile(file.Hash, file.ContentId));
        }

        /// <summary>
        /// A file made on the server with the given bytes, in the folder at parentPath.
        /// </summary>
        public ObjectModel PutOnServer(string parentPath, string name, byte[] bytes)
        {
            var parent = Find(parentPath);
            var transferId = Store.Upload("uplTheFile", parent.Hash, bytes, 0, bytes.Length);
            return Store.Make(parent.Hash, name, false, transferId);
        }

        /// <summary>
        /// Writes a file outside the synced folder and moves it in, so the client sees it whole.
        /// </summary>
        public string PutLocally(string relativePath, byte[] bytes)
        {
            var temp = Path.GetTempFileName();
            File.WriteAllBytes(temp, bytes);
            var target = Path.Combine(Root, relativePath);
            File.Move(temp, target);
            return target;
        }

        public static void WaitUntil(Func<bool> done, int seconds = 60)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out after " + seconds + " s");
                Thread.Sleep(250);
            }
        }

        public void Dispose()
        {
            if (Work != null)
                Stop();
            Server.Stop();
            DeleteFolder(_data);
            DeleteFolder(UserFolder);
        }

        /// <summary>
        /// Stop wakes the session threads without joining them, so one may still write a meta file
        /// while the folder is deleted: the delete is tried again after a short wait.
        /// </summary>
        private static void DeleteFolder(string path)
        {
            for (int attempt = 1; Directory.Exists(path); attempt++)
            {
                try
                {
                    Directory.Delete(path, true);
                }
                catch (IOException) when (attempt < 20)
                {
                    Thread.Sleep(500);
                }
            }
        }
    }
}
