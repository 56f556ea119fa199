/*
 * Tests the SDK's OAuth and FileApi calls against an in-process Server. Each test instance starts
 * its own server on port 0, with a temporary data folder and one known account. The constructor
 * points the static Environments.FILESYS_HOST_URL at the server's BaseUrl, so every SDK call made
 * afterwards goes to it. Dispose stops the server and deletes the folder. SignedIn builds a Client
 * from a signed-in OAuth for the tests that need one.
 */
using System;
using System.IO;
using System.Linq;
using CyleNo.SDK;
using CyleNo.WinApp.BLL.Extensions;
using CyleNoServer;
using Xunit;

namespace CyleNo.Tests
{
    /// <summary>
    /// The SDK against the server stand-in, started in-process on a free loopback port. Tests that
    /// point Environments at a server share this collection, so they do not run side by side.
    /// </summary>
    [Collection("Environments")]
    public class SdkTests : IDisposable
    {
        private const string Email = "user@example.com";
        private const string Password = "secret";

        /// <summary>
        /// A fresh Guid per test instance keeps each test's server data apart; Dispose deletes this
        /// whole tree recursively.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), "cyleno-sdk-" + Guid.NewGuid().ToString("N"));
        private readonly Server _server;

        public SdkTests()
        {
            // Port 0 lets the server take a free port; Email and Password are the account SignedIn
            // and the tests sign in with.
            _server = new Server(0, _data, Email, Password);
            _server.Start();
            // The host lives in static state, which is why the class joins the Environments
            // collection and does not run beside other tests that set it.
            Environments.FILESYS_HOST_URL = _server.BaseUrl;
        }

        public void Dispose()
        {
            _server.Stop();
            Directory.Delete(_data, true);
        }

        private static Client SignedIn()
        {
            var oauth = new OAuth("app", "app-secret");
            string error;
            // The error text is the assertion message, so a failed sign-in shows why it failed.
            Assert.True(oauth.SignIn(Email, Password, out error), error);
            return new Client(oauth);
        }

        [Fact]
        public void SignInIsRefusedForAWrongPassword()
        {
            var oauth = new OAuth("app", "app-secret");
            string error;

            Assert.False(oauth.SignIn(Email, "wrong", out error));
            // A refused sign-in must leave no access token behind, only an error text.
            Assert.Null(oauth.AccessToken);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void SecondMakeFileOfTheSameNameIsNameAlreadyInUse()
        {
            var files = SignedIn().FileApi;
            var root = files.Init().GetData();
            Assert.True(files.MakeFile(root.Hash, "a.txt").Ok);

            // Same parent and same name as the first call, so the answer is a logic error carrying
            // the name-in-use code.
            var again = files.MakeFile(root.Hash, "a.txt");

            Assert.True(again.HasLogicError);
            Assert.True(again.GetError().IsNameAlreadyInUse());
        }

        [Fact]
        public void DownloadOfAnUnknownContentIdIsResourceNotFound()
        {
            var files = SignedIn().FileApi;
            var file = files.MakeFile(files.Init().GetData().Hash, "a.txt").GetData();
            var error = default(DownloadErrorCode);
            string message = null;

            // The file exists but the content id does not, so Download returns null and reports
            // the cause through the ref error code.
            Assert.Null(files.Download(file.Hash, "4f1e0c", ref error, ref message));
            Assert.Equal(DownloadErrorCode.ResourceNotFound, error);
        }

        [Fact]
        public void SyncFromRevisionReturnsExactlyTheLaterChanges()
        {
            var files = SignedIn().FileApi;
            var root = files.Init().GetData();
            var kept = files.MakeFile(root.Hash, "kept.txt").GetData();
            var renamed = files.MakeFile(root.Hash, "old.txt").GetData();
            var removed = files.MakeDir(root.Hash, "gone").GetData();
            // Taking the revision after the last setup step leaves the three creations out of the
            // sync range.
            var from = removed.Revision;

            files.Rename("new.txt", renamed.Hash);
            files.Remove(removed.Hash);
            var added = files.MakeDir(root.Hash, "docs").GetData();
            var changes = files.Sync(root.Hash, from, 0);

            // Three changes follow from (the rename, the removal and the new folder), so the
            // revision ends at from + 3.
            Assert.Equal(from + 3, changes.RevisionID);
            // A rename shows up as old.txt deleted and new.txt added, listed in the order the
            // changes were made.
            Assert.Equal(new[] { "/cyleno/new.txt", "/cyleno/docs" }, changes.GetAdded().Select(x => x.Path));
            Assert.Equal(new[] { "/cyleno/old.txt", "/cyleno/gone" }, changes.GetDeleted().Select(x => x.Path));
            Assert.Equal(added.Hash, changes.GetAdded().Last().Hash);
            Assert.DoesNotContain(kept.Hash, changes.GetAdded().Concat(changes.GetDeleted()).Select(x => x.Hash));
            // A second Sync over the same range must give the same added hashes, so reading
            // changes does not consume them.
            Assert.Equal(changes.GetAdded().Select(x => x.Hash), files.Sync(root.Hash, from, 0).GetAdded().Select(x => x.Hash));
        }
    }
}
