/*
 * Exercises the extensions program. Its form shows a visible tray notification, and its non-public
 * Main returns when given no argument or a path to an item that does not exist.
 */
using System.Reflection;
using CyleNoExtensions;
using Xunit;

namespace CyleNo.Tests
{
    public class ExtensionsTests
    {
        private static void RunMain(params string[] args)
        {
            // Main is non-public, so it is found by reflection, and the string array is wrapped as
            // its single argument.
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        [Fact]
        public void FormOpensAndShowsNotification()
        {
            using (var form = new Form())
            {
                form.Show();
                form.ShowNotification("Copied.");
                Assert.NotNull(form.Icon);
                // Reads the private "notification" field to confirm the tray icon was made
                // visible.
                var tray = (System.Windows.Forms.NotifyIcon)typeof(Form).GetField("notification", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Assert.True(tray.Visible);
            }
        }

        [Fact]
        public void MainWithNoItemReturns()
        {
            RunMain();
        }

        [Fact]
        public void MainWithRemovedItemReturns()
        {
            RunMain("/tmp/cyleno-no-such-item");
        }
    }
}
