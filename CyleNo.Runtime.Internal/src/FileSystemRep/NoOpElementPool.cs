namespace CyleNo.Runtime.Internal.FileSystemRep
{
    /// <summary>
    /// No op tree element pool, used for passing off the "assert" emptiness
    /// </summary>
    public class NoOpElementPool : ITreeElementPool
    {
        /// <summary>
        /// Shared mutable static field; assigning it replaces the instance for every user.
        /// </summary>
        public static NoOpElementPool Instance = new NoOpElementPool();
        /// <summary>
        /// Reports success without storing anything, so later lookups still return null.
        /// </summary>
        public bool AddVertex(FileSystemRep.ITreeNode v)
        {
            return true;
        }

        public FileSystemRep.ITreeEdge GetEdge(long id)
        {
            return null;
        }

        public FileSystemRep.ITreeNode GetNode(long id)
        {
            return null;
        }


        /// <summary>
        /// Returns null for every type, since T is constrained to reference types.
        /// </summary>
        T ITreeElementPool.GetTypedNode<T>(long id)
        {
            return default(T);
        }
    }
}
