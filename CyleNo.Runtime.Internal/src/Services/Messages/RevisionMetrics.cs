/*
 * Fixed per-revision metrics: file and folder counts as int, and trash and snapshot usage as long.
 * Within this class only the constructor assigns them.
 */
namespace CyleNo.Runtime.Internal.Services.Messages
{
    public class RevisionMetrics
    {
        public RevisionMetrics(int fileCount, int folderCount, long trashUsage, long snapshotUsage)
        {
            this.FileCount = fileCount;
            this.FolderCount = folderCount;
            this.TrashUsage = trashUsage;
            this.SnapshotUsage = snapshotUsage;
        }
        public int FileCount { get; private set; }
        public int FolderCount { get; private set; }
        public long TrashUsage { get; private set; }
        public long SnapshotUsage { get; private set; }
    }
}
