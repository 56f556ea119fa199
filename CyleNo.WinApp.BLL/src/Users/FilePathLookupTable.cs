using System.Collections.Generic;

namespace CyleNo.WinApp.BLL.Users
{
    /// <summary>
    /// This class is to build a hash table to save relationship
    /// of the relative path to the; full path of file/folder names which are different in their cases only
    /// Example: TEST and test; have the same relative path; however, they are two seperate directories
    /// </summary>
    public class FilePathLookupTable
    {
        // this is a hash table for looking up a file item;
        // However, it uses the Windows default ignore - lower / upper case
        // (i.e. Test and test are the same <- use this table to resolve the names of the two files)
        // table: [relative path, full path]
        private Dictionary<string, string> table;

        /// <summary>
        /// Constructor
        /// </summary>
        public FilePathLookupTable()
        {
            // The dictionary uses the default ordinal comparer, so "Test" and "test" are separate
            // keys even though Windows treats them as one path.
            table = new Dictionary<string, string>();
        }

        /// <summary>
        /// Clear the table
        /// </summary>
        public void ClearTable()
        {
            table.Clear();
        }

        /// <summary>
        /// Insert a piar of relative path and full file / folder name to the table
        /// </summary>
        /// <param name="relativePath"></param>
        /// <param name="fullPath"></param>
        public void InsertPair(string relativePath, string fullPath)
        {
            // Inserting an existing relative path replaces its full path, so the last insert wins
            // and duplicates never throw.
            if (!table.ContainsKey(relativePath))
            {
                table.Add(relativePath, fullPath);
            }
            else
            {
                table.Remove(relativePath);
                table.Add(relativePath, fullPath);
            }
        }

        /// <summary>
        /// Retrieve full path by relative path
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public string RetrieveFullPath(string relativePath)
        {
            // A missing key returns an empty string rather than null or an exception; callers must
            // check for "" to detect absence.
            if (table.ContainsKey(relativePath))
                return table[relativePath];
            return "";
        }

        /// <summary>
        /// Delete pair with relative path
        /// </summary>
        /// <param name="relativePath"></param>
        public void DeletePair(string relativePath)
        {
            // Deleting a path that is not present does nothing.
            if (table.ContainsKey(relativePath))
                table.Remove(relativePath);
        }
    }
}
