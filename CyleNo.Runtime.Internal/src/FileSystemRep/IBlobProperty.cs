using System;
using System.Diagnostics.Contracts;

namespace CyleNo.Runtime.Internal.FileSystemRep
{
    public interface IBlobProperty
    {
        DateTime CreatedOn { get; }

        long Id { get; }

        string StorageRefId { get; }

        short StorageState { get; }

        /// <summary>
        /// Indicated whehter the object is missing some properties.
        /// </summary>
        bool IsTransient { get; }
        /// <summary>
        /// Complete and failure are separate flags, so a blob may be neither while still being
        /// processed.
        /// </summary>
        bool IsComplete { get; }
        bool IsFailure { get; }
    }
}
