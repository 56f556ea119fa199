/*
 * Tests two business-layer rules in isolation. The first checks that instance contexts sharing one
 * sync-status file keep the larger stored revisions and survive concurrent revision setters. The
 * second checks that the ignore-file filter sorts paths into system-generated, other temporary,
 * client temporary or no match. Contexts are built through non-public constructors by reflection,
 * and each test writes into its own new temp folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CyleNo.WinApp.BLL;
using CyleNo.WinApp.BLL.Policy;
using CyleNo.WinApp.BLL.Users;
using CyleNo.WinApp.BLL.Utilities;
using Xunit;

namespace CyleNo.Tests
{
    public class BllRulesTests
    {
        /// <summary>
        /// Makes a GUID-named folder under the temp path before returning, so no two tests share a
        /// status or ignore file.
        /// </summary>
        private static string NewTempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "bll-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The constructor is non-public, so it is reached by reflection with the file-system
        /// context and null as its two arguments.
        /// </summary>
        private static UserInstanceContext NewInstance(UserFileSystemContext fileSystemContext)
        {
            return (UserInstanceContext)Activator.CreateInstance(typeof(UserInstanceContext),
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                null, new object[] { fileSystemContext, null }, null);
        }

        [Fact]
        public void SyncStatusKeepsTheLargerRevisions()
        {
            // Passing true lets Activator use a non-public parameterless constructor.
            var fileSystemContext = (UserFileSystemContext)Activator.CreateInstance(typeof(UserFileSystemContext), true);
            fileSystemContext.UserSyncStatusFullPath = Path.Combine(NewTempDir(), "status.xml");

            var first = NewInstance(fileSystemContext);
            first.ServerRevision = 7;
            first.LocalRevision = 5;
            // A second context writes the lower local revision 3 to the same status file after 5
            // was written, and the load below still reads 5, so a smaller value does not replace a
            // stored larger one.
            NewInstance(fileSystemContext).LocalRevision = 3;

            var loaded = NewInstance(fileSystemContext);
            loaded.LoadRevisionsFromDisk();

            Assert.Equal(5, loaded.LocalRevision);
            Assert.Equal(7, loaded.ServerRevision);

            // The group and share-link revisions are set on different threads at once.
            var setters = new[]
            {
                Task.Run(() => { for (var i = 1; i <= 100; i++) loaded.GroupRevision = i; }),
                Task.Run(() => { for (var i = 1; i <= 100; i++) loaded.SharelinkRevision = i; })
            };
            // The 30-second bound turns a deadlock between the two setters into a failure instead
            // of a hang; the final values are not checked.
            Assert.True(Task.WaitAll(setters, 30000));
        }

        [Fact]
        public void FilterHelperClassesIgnoredNamesAndTemporaries()
        {
            var dir = NewTempDir();
            // Written: a '#' line, a plain name, a bracketed line and a wildcard pattern; the
            // asserts below match Thumbs.db and ~$* against them.
            File.WriteAllLines(Path.Combine(dir, "ignore.txt"), new[] { "# system", "Thumbs.db", "[temporary]", "~$*" });
            Configurations.Instance.ConfigureSystemSettings("ignore.txt", ".cytmp", null).ConfigreRuntimeSystemSettings("test", dir);

            // "thumbs.DB" differs from the listed "Thumbs.db" only in case, so the match ignores
            // case.
            Assert.Equal(PatternMatchCategory.SystemGenerated, FilterHelper.IsMatchIgnoreFilePatterns(Path.Combine(dir, "thumbs.DB")));
            Assert.Equal(PatternMatchCategory.OtherTemporary, FilterHelper.IsMatchIgnoreFilePatterns(Path.Combine(dir, "~$a.docx")));
            // Matched by the ".cytmp" extension passed to ConfigureSystemSettings above, not by
            // the ignore file.
            Assert.Equal(PatternMatchCategory.CyleNoTemporary, FilterHelper.IsMatchIgnoreFilePatterns(Path.Combine(dir, "a.docx.cytmp")));
            // Failure is the result when no pattern applies, as for an ordinary document.
            Assert.Equal(PatternMatchCategory.Failure, FilterHelper.IsMatchIgnoreFilePatterns(Path.Combine(dir, "a.docx")));
        }
    }
}
