/*
 * Defines the identity fields every tree node exposes, comparable through IEquatable.
 */
using System;

namespace CyleNo.Runtime.Internal.FileSystemRep
{
    public enum TreeNodeCategory
    {
        /// <summary>
        /// Numbering starts at 1, so the default TreeNodeCategory value, 0, matches neither File
        /// nor Directory.
        /// </summary>
        File = 1,
        Directory = 2,
    }

    public interface ITreeNodeBase : IEquatable<ITreeNodeBase>
    {
        string Name { get; }

        long ID { get; }

        string Extension { get; }

        DateTime CreatedOn { get; }

        TreeNodeCategory Category { get; }

        long BasedOn { get; }
    }
}
