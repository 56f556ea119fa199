using System.Collections.Generic;

namespace CyleNo.Runtime.Internal.FileSystemRep
{
    public interface ISnapshotProperty
    {
        bool IsSysBehavior { get; }
        string FullPath { get; }

        string OriginalIdPath { get; }

        IEnumerable<long> IdPath { get; }

        long ParentId { get; }


        /// <summary>
        /// End revision ID is "Exclusive"
        /// </summary>
        long EndRevisionId { get; }


        /// <summary>
        /// Start reivison ID is "Inclusive"
        /// </summary>
        long StartRevisionId { get; }

        long InEdgeId { get; }
    }
}
