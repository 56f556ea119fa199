using System.IO;
using System.Linq;
using CyleNo.WinApp.BLL.Users;

namespace CyleNo.WinApp.BLL.Utilities
{
    /// <summary>
    /// Builds the client's paths. A relative path starts with a separator and never ends with one,
    /// e.g. "\cyleno\docs"; the user root itself is "". Both '\' and '/' are read as separators, so
    /// the server's "/cyleno/docs" reads as a relative path too.
    /// </summary>
    public class WellDefPath
    {
        private static readonly char Separator = Path.DirectorySeparatorChar;

        private static readonly char[] Separators = { '\\', '/' };

        /// <summary>
        /// Made per user context; the joins need nothing from it, so it is not kept.
        /// </summary>
        public WellDefPath(UserFileSystemContext fileSystemContext)
        {
        }

        public string GetFullPath(string root, string relativePath)
        {
            return GetStaticFullPath(root, relativePath);
        }

        public string GetFullPath(string root, string relativePath, string name)
        {
            return GetStaticFullPath(root, relativePath, name);
        }

        /// <summary>
        /// Joins the root and the parts with one separator each; empty parts are skipped, so
        /// ("C:\u", "", "meta.xml") gives "C:\u\meta.xml".
        /// </summary>
        public static string GetStaticFullPath(string root, params string[] parts)
        {
            var path = root.TrimEnd(Separators);
            foreach (var part in parts.Select(NormalizeRelativePath).Where(x => x.Length > 0))
            {
                path += part;
            }

            return path;
        }

        public static string GetParentFullPath(string fullPath)
        {
            return Path.GetDirectoryName(fullPath);
        }

        /// <summary>
        /// "cyleno//docs/" gives "\cyleno\docs"; "" and "\" give "".
        /// </summary>
        public static string NormalizeRelativePath(string relativePath)
        {
            var names = relativePath.Split(Separators).Where(x => x.Length > 0).ToArray();
            return names.Length == 0 ? string.Empty : Separator + string.Join(Separator.ToString(), names);
        }

        /// <summary>
        /// Unifies the separators and drops doubled and trailing ones, so the path compares with the
        /// paths built here; a leading double separator (a network share) stays.
        /// </summary>
        public static string NormalizeFullPath(string fullPath)
        {
            var lead = fullPath.Length - fullPath.TrimStart(Separators).Length;
            return new string(Separator, lead) + NormalizeRelativePath(fullPath).TrimStart(Separator);
        }

        public static void CreateEmptyFile(string fullPath)
        {
            File.Create(fullPath).Dispose();
        }
    }
}
