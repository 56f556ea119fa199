using System.Collections.Generic;

namespace CyleNo.SDK.Interfaces.Response
{
    /// <summary>
    /// The changes after a revision, with the revision counters and usage the server has now.
    /// </summary>
    public interface IGetChangeResponse<T>
    {
        bool AnyExceptionOnAPICall { get; }
        bool HasLogicError { get; }

        IEnumerable<T> GetAdded();
        IEnumerable<T> GetDeleted();
        IEnumerable<T> GetUpdatedSharelink();

        long RevisionID { get; }
        long SharelinkRevisionID { get; }
        long GlobalGroupRevisionID { get; }

        int FileCount { get; }
        int FolderCount { get; }
        long SnapshotUsage { get; }
    }
}
