namespace CyleNo.Runtime.Internal.FileSystemRep
{
    /// <summary>
    /// Interfce marker for all elements that can be included in a graph (tree)
    /// </summary>
    public interface ITreeElement
    {
        /// <summary>
        /// An element should have a unique identifier over the system.
        /// </summary>
        long ID { get; }
    }


    /// <summary>
    /// Tree element pool maintains the consistency of all tree elements.
    /// Every time the ChangeSet for certain revision is applied, the tree element pool
    /// is altered accordingly (adding or removing corresponding elements.)
    /// </summary>
    public interface ITreeElementPool
    {
        /// <summary>
        /// Lookups return null when no element with the id exists.
        /// </summary>
        ITreeNode GetNode(long id);
        ITreeEdge GetEdge(long id);
        T GetTypedNode<T>(long id) where T : class, ITreeNode;

        /// <summary>
        /// Returns true also when the node was already present.
        /// </summary>
        bool AddVertex(ITreeNode v);
    }
}
