/*
 * With the regular poller stopped, a file added on the server must still reach the synced folder.
 * The test first waits until SignalR works and the local revision equals the server store's
 * revision.
 */
using System.IO;
using Xunit;

namespace CyleNo.Tests
{
    /// <summary>
    /// Issue 10: the stand-in's SignalR notification wakes the client's poller.
    /// </summary>
    public class RealtimeTests
    {
        [Fact]
        public void ChangeOnServerIsDownloadedAfterANotification()
        {
            using (var session = new ClientSession())
            {
                var context = session.Work.SessionContext;
                // Stopping polling first leaves the notification as the only trigger for the
                // download.
                context.PollingBehaviorController.Stop();
                ClientSession.WaitUntil(() => context.PollingBehaviorController.IsSignalRWorking
                    && context.InstanceContext.LocalRevision == session.Store.Revision, 20);

                session.PutOnServer("/cyleno", "pushed.txt", new byte[] { 9 });
                ClientSession.WaitUntil(() => File.Exists(Path.Combine(session.Root, "pushed.txt")), 20);
            }
        }
    }
}
