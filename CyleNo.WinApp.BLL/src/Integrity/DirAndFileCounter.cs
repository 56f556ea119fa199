/*
 * Recursively adds to the caller's ref counters the number of non-ignored files and folders under
 * a folder and the total size of those files in bytes. The starting folder itself is not counted,
 * and the counters are added to, not reset, so the caller sets their starting values.
 */
using System.IO;
using System.Linq;
using CyleNo.WinApp.BLL.Policy;
using CyleNo.WinApp.BLL.Utilities;

namespace CyleNo.WinApp.BLL.Integrity
{
    /// <summary>
    /// Scan the current directory content.
    /// </summary>
    public static class DirAndFileCounter
    {
        public static void Scan(string parentFullPath, ref int folderCounter, ref int fileCounter, ref long totalSize)
        {
            // filter unmatched patterns
            var allFiles = Directory.GetFiles(parentFullPath).Where(
                                                                    y =>
                                                                    FilterHelper.IsMatchIgnoreFilePatterns(y) ==
                                                                    PatternMatchCategory.Failure
                                                                    );
            var allDirs = Directory.GetDirectories(parentFullPath).Where(
                                                                         y =>
                                                                         FilterHelper.IsMatchIgnoreFilePatterns(y) ==
                                                                         PatternMatchCategory.Failure
                                                                         );

            // Count runs the deferred ignore filter, and the loops below run it again; the counts
            // are added before any size is read.
            fileCounter += allFiles.Count();            
            folderCounter += allDirs.Count();

            //For each file within this directory
            foreach (string file in allFiles)
            {
                // Size comes from FileInfo.Length; a file removed after listing makes it throw,
                // and the exception leaves Scan with the counts already added.
                var  fileSize = new FileInfo(file).Length;
                totalSize += fileSize;
            }

            //Scan child folder recursively
            foreach (string dir in allDirs)
            {
                // Each subfolder adds into the same counters, so the totals cover the whole tree.
                Scan(dir, ref folderCounter, ref fileCounter, ref totalSize);
            }
        }
    }
}
