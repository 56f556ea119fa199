/*
 * Runs the whole client start through ClientSession. A signed-in session must have the server
 * root's hash in its root metadata, a commit file in its user folder, and the URL-encoded email in
 * the registry value CurrentCyleNoUser. It must also catch up to a file put on the server
 * afterwards. A wrong password must give no session, a non-empty error and no user folder.
 */
using System.IO;
using System.Web;
using Microsoft.Win32;
using Xunit;

namespace CyleNo.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartSignsInAndRunsTheSession()
        {
            using (var session = new ClientSession())
            {
                var context = session.Work.SessionContext;
                Assert.Equal(session.Store.Root().Hash, context.LifeTimeContext.RootMetadata.GlobalHash);
                Assert.True(File.Exists(Path.Combine(session.UserFolder, "meta", "commit", "commit.xml")));
                using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\CyleNoSettings"))
                {
                    Assert.Equal(HttpUtility.UrlEncode(session.Email), key.GetValue("CurrentCyleNoUser"));
                }

                session.PutOnServer("/cyleno", "seen.txt", new byte[] { 1 });
                // syncstatus.xml is only checked once the client's server revision has reached the
                // store's, after the new file was seen.
                ClientSession.WaitUntil(() => context.InstanceContext.ServerRevision == session.Store.Revision);
                Assert.True(File.Exists(Path.Combine(session.UserFolder, "meta", "syncstatus.xml")));
            }
        }

        [Fact]
        public void WrongPasswordStartsNoSession()
        {
            using (var session = new ClientSession(false))
            {
                string error;
                // SignInAndStart is called directly with a bad password; a null result means no
                // session was started.
                Assert.Null(WinApp.Program.SignInAndStart(session.Email, "wrong", out error));
                Assert.False(string.IsNullOrEmpty(error));
                Assert.False(Directory.Exists(session.UserFolder));
            }
        }
    }
}
