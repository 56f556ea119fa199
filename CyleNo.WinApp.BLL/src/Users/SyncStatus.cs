/*
 * Holds four revision numbers: local, server, share-link and group.
 */
namespace CyleNo.WinApp.BLL.Users
{
    public class SyncStatus
    {
        public long LocalRevision { get; set; }
        public long ServerRevision { get; set; }
        public long SharelinkRevision { get; set; }
        public long GroupRevision { get; set; }
    }
}
