using System;
using System.Collections.Generic;
using CyleNo.Runtime.Internal.FileSystemRep;

namespace CyleNo.Runtime.Internal.Services
{
    /// <summary>
    /// This interface is an instantiation of the 'File System/Storage Service'
    /// The functions defined should be 'consistent with a modern file system'. Specificly, .
    /// 1. A file must belong to a directory, which is in turn
    /// in a upper level directory, recursively till the root directory. While
    /// 2. A directory always contains zero or more files or folders.
    /// </summary>
    [Obsolete("We will remove this interface in the future.")]
    public interface IPublicFileSystemService
    {
        /// <summary>
        /// Keyed by customer id rather than account GUID, unlike the other services.
        /// </summary>
        IEnumerable<ITreeNode> GetTopLevelFileObjects(long customerId);

        void RetainUserAccessRecord(long customerId, long accountId, long itemId);

        /// <summary>
        /// Resolves which account owns an item for the given customer.
        /// </summary>
        long QueryAccountId(long customerId, long itemId);

        bool HasTopLevelDirObjects(long customerId);

        void Logout(long accountId);
    }
}
