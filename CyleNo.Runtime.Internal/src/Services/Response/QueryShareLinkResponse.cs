/*
 * Reports a file or directory ID and whether its share link or the item itself is deleted.
 */
namespace CyleNo.Runtime.Internal.Services.Response
{
    public class QueryShareLinkResponse
    {
        public long FileOrDirID { get; set; }

        public bool IsShareLinkDeleted { get; set; }

        public bool IsFileDeleted { get; set; }
    }
}
