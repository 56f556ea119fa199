/*
 * Computes an MD5 hash of stream or file content as Base64 text, and reads last-write times in UTC
 * for files and directories.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using log4net;

namespace CyleNo.WinApp.BLL.Utilities
{
    public static class ContentHash
    {

        private static ILog _logger = LogManager.GetLogger("CyleNo.WinApp.BLL.Utilities");

        public static string GenerateFileContentHash(Stream stream)
        {
            string hash = string.Empty;
            {
                // The inner using disposes the passed stream after hashing, so callers cannot read
                // from it afterwards.
                using (MD5 hasher = MD5.Create())
                using (stream)
                {
                    // MD5 yields 16 bytes, so every hash is a 24-character Base64 string ending in
                    // ==.
                    hash = Convert.ToBase64String(hasher.ComputeHash(stream));
                }
            }

            return hash;
        }

        public static string GenerateFileContentHash(this string fullpath)
        {
            string hash = string.Empty;
            {
                using (var fileStream = File.OpenRead(fullpath))
                {
                    hash = GenerateFileContentHash(fileStream);
                }
            }

            return hash;
        }

        public static DateTime RetrieveFileTimeStamp(this string fileFullPath)
        {
            FileInfo fi = new FileInfo(fileFullPath);

            return fi.LastWriteTimeUtc;
        }

        public static DateTime RetrieveDirectoryTimeStamp(string dirFullPath)
        {
            DirectoryInfo fi = new DirectoryInfo(dirFullPath);

            return fi.LastWriteTimeUtc;
        }

    }
}
