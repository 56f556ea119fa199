using System;
using QuikGraph;

namespace CyleNo.Runtime.Internal.FileSystemRep
{
    public enum TreeEdgeCategory
    {
        NodeToNode = 1,
        NodeToBlob = 2,
    }

    /// <summary>
    /// Edges link a node to a node or to a blob, so a target is not always a folder entry.
    /// </summary>
    public interface ITreeEdge : IEdge<ITreeNode>, IEquatable<ITreeEdge>
    {
        /// <summary>
        /// The ID must be unique throughout the rule range.
        /// </summary>
        long ID { get; }

        TreeEdgeCategory Category { get; }

        /// <summary>
        /// 如果这个节点被加到树里了，把这项设置为true. 以防无限递归调用add操作
        /// By default, when adding both ends of an edge, whether the latter endpoint is aleary
        /// in the tree, result in error. It's caller's responsibility to call AddVertex at both
        /// endpoints first, before calling AddEdge. Caller can use "InTree"
        /// to avoid explicitly invoked AddVertex at both ends in certain circumstance.
        /// 
        /// When called, caller needs also update the following states:
        /// this.Source.InTree;
        /// this.Target.InTree;
        /// </summary>
        bool InTree { get; set; }

        long StartRevision { get; }

        /// <summary>
        /// Null end revision means the edge is still current.
        /// </summary>
        long? EndRevision { get; }

        /// <summary>
        /// Checks whether the edge changed relative to the given target revision.
        /// </summary>
        bool IsDirty(long toRevisionId);
    }
}
