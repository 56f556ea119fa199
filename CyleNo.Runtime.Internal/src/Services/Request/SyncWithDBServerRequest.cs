/*
 * Carries an account ID and the latest tree revision ID for a database server sync, both fixed at
 * construction, plus a settable ErrorCode naming the sync type.
 */
using CyleNo.DataModeling.Internal.FileSystemDB;

namespace CyleNo.Runtime.Internal.Services.Request
{
    public class SyncWithDBServerRequest
    {
        private readonly long _accountId;
        private readonly long _latestTreeRevisionId;

        /// <summary>
        /// When the caller omits syncType it defaults to
        /// ERROR_YOUR_REQUEST_IS_NOT_LATEST_REVISION_BUT_RE_SYNC_COMPLETE, and the public setter
        /// can still change it later.
        /// </summary>
        public SyncWithDBServerRequest(long accountId, long latestTreeRevisionId, ErrorCode syncType = ErrorCode.ERROR_YOUR_REQUEST_IS_NOT_LATEST_REVISION_BUT_RE_SYNC_COMPLETE)
        {
            this._accountId = accountId;
            this._latestTreeRevisionId = latestTreeRevisionId;
            this.SyncType = syncType;
        }

        public ErrorCode SyncType { get; set; }

        public long AccountId{get { return this._accountId; }}
        public long LatestTreeRevisionId { get { return this._latestTreeRevisionId; } }
 
    }
}
