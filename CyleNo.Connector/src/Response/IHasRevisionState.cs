/*
 * Revision state that a response reports: a revision id plus file and folder counts, trash and
 * snapshot usage, and share-link and global-group revision ids.
 */
namespace CyleNo.Connector.Response
{
    /// <summary>
    /// 履歴情報を持つレスポンス用インタフェース
    /// </summary>
    public interface IHasRevisionState
    {
        /// <summary>
        /// 変更を取得するために使用するパラメータ
        /// </summary>
        long RevisionID { get; }

        int FileCount { get; }

        int FolderCount { get; }

        long TrashUsage { get; }

        long SnapshotUsage { get; }

        long SharelinkRevisionID { get; }

        long GlobalGroupRevisionID { get; }
    }
}
