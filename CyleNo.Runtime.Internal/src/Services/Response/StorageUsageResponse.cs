/*
 * Settable IStorageUsage with int counts of files, images, documents, trash items and folders, and
 * long trash and total sizes.
 */
using CyleNo.Runtime.Interfaces.Responses;

namespace CyleNo.Runtime.Internal.Services.Response
{
    public class StorageUsageResponse : IStorageUsage
    {
        public int FileCount { get; set; }
        public int ImageCount { get; set; }
        public int DocumentCount { get; set; }
        public long TrashSize { get; set; }
        public int TrashCount { get; set; }
        public int FolderCount { get; set; }
        public long TotalSize { get; set; }
    }
}
