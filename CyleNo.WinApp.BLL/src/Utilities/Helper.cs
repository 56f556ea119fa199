using System;
using System.IO;
using System.Xml.Linq;
using log4net;

namespace CyleNo.WinApp.BLL.Utilities
{
    /// <summary>
    /// File helpers for the meta XML files, the downloads and the per-user folders.
    /// </summary>
    public static class Helper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Helper));

        private const string SavingSuffix = ".saving";

        /// <summary>
        /// Reads the file while other handles may still hold it open.
        /// </summary>
        public static XDocument LoadSafely(string xmlFile)
        {
            using (var stream = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                return XDocument.Load(stream);
            }
        }

        /// <summary>
        /// Writes a copy beside the file and then swaps it in, so a crash never leaves a half-written
        /// file. The folder is made when missing: a folder's commit meta folder appears on its first
        /// write.
        /// </summary>
        public static void SaveSafetly(XDocument document, string xmlFile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(xmlFile));
            var savingFile = xmlFile + SavingSuffix;
            document.Save(savingFile);
            if (File.Exists(xmlFile))
            {
                File.Replace(savingFile, xmlFile, null);
            }
            else
            {
                File.Move(savingFile, xmlFile);
            }
        }

        /// <summary>
        /// True while another handle writes the file (or denies reading it); readers, such as the
        /// client's own hashing on another thread, do not lock it. A missing file is not locked.
        /// </summary>
        public static bool IsFileLocked(string fullPath)
        {
            if (!File.Exists(fullPath))
            {
                return false;
            }

            try
            {
                using (new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                }

                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// Copies the stream into the file, replacing what was there.
        /// </summary>
        public static void Write(Stream stream, string fullPath)
        {
            using (var file = new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                stream.CopyTo(file);
            }
        }

        /// <summary>
        /// Empties the folder; the folder itself stays, since the clean-ups run inside folders that
        /// were just made.
        /// </summary>
        public static void DeleteFolderRecursively(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }

            foreach (var file in Directory.GetFiles(folder))
            {
                TryDelete(() => File.Delete(file));
            }

            foreach (var dir in Directory.GetDirectories(folder))
            {
                TryDelete(() => Directory.Delete(dir, true));
            }
        }

        /// <summary>
        /// Deletes the files and folders left under the folder with the client's temporary
        /// extension by an interrupted move.
        /// </summary>
        public static void DeleteTmpRecursively(string folder)
        {
            var tmpExtension = Configurations.Instance.SystemTmpExtension;
            if (string.IsNullOrEmpty(tmpExtension) || !Directory.Exists(folder))
            {
                return;
            }

            foreach (var file in Directory.GetFiles(folder))
            {
                if (file.EndsWith(tmpExtension, StringComparison.OrdinalIgnoreCase))
                {
                    TryDelete(() => File.Delete(file));
                }
            }

            foreach (var dir in Directory.GetDirectories(folder))
            {
                if (dir.EndsWith(tmpExtension, StringComparison.OrdinalIgnoreCase))
                {
                    TryDelete(() => Directory.Delete(dir, true));
                }
                else
                {
                    DeleteTmpRecursively(dir);
                }
            }
        }

        /// <summary>
        /// Removes the empty folders under the folder, deepest first; the folder itself stays.
        /// </summary>
        public static void DeleteFolderOnEmptyRecursively(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }

            foreach (var dir in Directory.GetDirectories(folder))
            {
                DeleteFolderOnEmptyRecursively(dir);
                if (Directory.GetFileSystemEntries(dir).Length == 0)
                {
                    TryDelete(() => Directory.Delete(dir));
                }
            }
        }

        /// <summary>
        /// An entry held open by another program is logged and left for the next clean-up.
        /// </summary>
        private static void TryDelete(Action delete)
        {
            try
            {
                delete();
            }
            catch (IOException ex)
            {
                _logger.ZPError(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.ZPError(ex);
            }
        }
    }
}
