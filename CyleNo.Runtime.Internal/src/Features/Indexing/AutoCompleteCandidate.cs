/*
 * Plain property bag for one auto-complete hit, holding its ID, deleted and directory flags, name,
 * path, size, and file and folder counts.
 */
namespace CyleNo.Runtime.Internal.Features.Indexing
{
    public class AutoCompleteCandidate
    {
        public long Id { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsDirectory { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
        public int FileCount { get; set; }
        public int FolderCount { get; set; }
    }
}
