using System;
using System.Collections.Generic;
using CyleNo.DataModeling.Internal.FileSystemDB;
using CyleNo.Runtime.Internal.FileSystemRep;
using CyleNo.Runtime.Interfaces.Requests;
using CyleNo.Runtime.Internal.Services.Response;
using CyleNo.Runtime.Internal.Services.Messages;

namespace CyleNo.Runtime.Internal.Services
{
    /// <summary>
    /// Get the infomation for all the application level objects (which does not include any deleted item or expired object)
    /// </summary>
    public interface ILevelReader
    {
        /// <summary>
        /// Returns the root together with the revision state it was read at.
        /// </summary>
        GetRootResponse GetRootDirectory(string accountGUID);

        IFileOrDirFullFledgedDesc GetFileOrDirectory(string accountGUID, long fileOrDirId);

        /// <summary>
        /// Marked obsolete as an error, so any call fails to compile.
        /// </summary>
        [Obsolete("To be removed", true)]
        IFileOrDirFullFledgedDesc GetFileOrDirectoryDirectly(string accountGUID, long fileOrDirId);

        /// <summary>
        /// Get file or directory in batch
        /// </summary>
        /// <param name="fileOrDirIds"></param>
        /// <returns></returns>
        IEnumerable<IFileOrDirFullFledgedDesc> GetFileOrDirectoryList(string accountGUID, IEnumerable<long> fileOrDirIds);

        /// <summary>
        /// Retrieve a listing of all the references leading to 
        /// the latest snapshot of the file
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        Tuple<string, EnodingStateEnum> RetrieveStorageReference(string accountGUID, long fileId, out string fileName, out long fileSize);

        /// <summary>
        /// Get whole path in a reversed order of the target node. If the requested node is the root, the first element of the returned enumerable would be the node itself
        /// </summary>
        /// <param name="accountGUID"></param>
        /// <param name="dirId"></param>
        /// <returns></returns>
        IEnumerable<IFileOrDirFullFledgedDesc> GetUpperLevelDirsAndLastLevelFiles(string accountGUID, long dirId);

        /// <summary>
        /// Returns only directories above the given node.
        /// </summary>
        IEnumerable<IFileOrDirFullFledgedDesc> GetUpperLevelDirs(string accountGUID, long fileOrDirId);

        /// <summary>
        /// Search for children contents in a directory (because it is for generalized use, it has to be generalized in return type)
        /// Search for contents inside the directory - note that we assume that directories are shallow copied only. Deep copy of folder is possible only
        /// if we use it locally and remove it immediately.
        /// </summary>
        /// <param name="dirId"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        IEnumerable<IFileOrDirFullFledgedDesc> SearchChildrenInDirectory(string accountGUID, long dirID, ISearchRequest criteria, out int total);

        /// <summary>
        /// Returns changes since the given revision along with the latest revision state.
        /// </summary>
        NodeDiffResponse GetNodeChangeSet(string accountGUID, long startRevision);

        /// <summary>
        /// A clash with an existing item is reported through redundant, alongside the generated
        /// name.
        /// </summary>
        string GenerateUniqueName(string accountGUID, long dirID, string name, string extension, out IFileOrDirFullFledgedDesc redundant);
    }
}
