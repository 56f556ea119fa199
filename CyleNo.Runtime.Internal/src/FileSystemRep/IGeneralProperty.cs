using System;

namespace CyleNo.Runtime.Internal.FileSystemRep
{
    /// <summary>
    /// Equality is part of the contract, so implementations decide when two property sets match.
    /// </summary>
    public interface IGeneralProperty : IEquatable<IGeneralProperty>
    {
        /// <summary>
        /// Represents the latest revision which has modified this node.
        /// Note:
        /// 1. Newly created node has the "Revision"  as its creation revision (i.e. the same as CreatedRevisionID) 
        /// 2. Deleted nodes has the revision number of deletion.
        /// 3. Restored nodes has the revision number of restoration.
        /// </summary>
        long Revision { get; }

        bool IsFavorite { get; }

        /// <summary>
        /// Indicate the size of a file or a folder
        /// </summary>
        long Size { get; }

        /// <summary>
        /// Indids the file count in a directory
        /// </summary>
        int FileCount { get; }


        /// <summary>
        /// Indids the folder count in a directory
        /// </summary>
        int FolderCount { get; }

        /// <summary>
        /// The full path after deletion - usually for the purpose of move into trash bin
        /// The Value might be null if the file is not deleted
        /// </summary>
        string FullPathOnDeleted { get; }

        /// <summary>
        /// Indicates the current file is deleted - no matter in a trash bin or not trash bin
        /// </summary>
        bool IsDeleted { get; }
    }
}
