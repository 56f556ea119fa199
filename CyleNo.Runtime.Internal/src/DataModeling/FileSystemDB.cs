namespace CyleNo.DataModeling.Internal.FileSystemDB
{
    /// <summary>
    /// Encoding state of a stored blob.
    /// </summary>
    public enum EnodingStateEnum
    {
    }

    /// <summary>
    /// Database-side result codes; a sync request is tagged with one of them.
    /// </summary>
    public enum ErrorCode
    {
        ERROR_YOUR_REQUEST_IS_NOT_LATEST_REVISION_BUT_RE_SYNC_COMPLETE,
    }

    public interface IPermission4ShareLink
    {
    }

    public interface INodeShareLink
    {
    }

    public interface IVisitedShareLink
    {
    }
}
