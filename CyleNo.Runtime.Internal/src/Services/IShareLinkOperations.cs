/*
 * Declares the share-link operations for an account. Create, update and cancel each target an
 * object by ID and return that object's full description. Queries resolve a link string or list
 * changes from a given revision.
 */
using CyleNo.Runtime.Internal.Services.Messages;
using CyleNo.Runtime.Internal.Services.Response;

namespace CyleNo.Runtime.Internal.Services
{
    public interface IShareLinkOperations
    {
        IFileOrDirFullFledgedDesc CreateShareLink(string accountGUID, long objectId, string accessCode, byte permission);
        IFileOrDirFullFledgedDesc UpdateShareLink(string accountGUID, long objectId, string accessCode, byte permission);
        IFileOrDirFullFledgedDesc CancelShareLink(string accountGUID, long objectId);
        QueryShareLinkResponse QueryShareLink(string accountGUID, string shareLink);
        /// <summary>
        /// The start revision marks the point from which share-link changes are returned.
        /// </summary>
        SharelinkDiffResponse GetShareLinkChangeSet(string accountGUID, long startShareLinkRevision);
    }
}
