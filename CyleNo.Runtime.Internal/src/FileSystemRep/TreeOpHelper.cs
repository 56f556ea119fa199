/*
 * Extension methods that classify a tree node by its Category; calling either on a null node
 * throws NullReferenceException when Category is read.
 */
namespace CyleNo.Runtime.Internal.FileSystemRep
{
    public static class TreeOpHelper
    {
        public static bool IsFile(this ITreeNode node)
        {
            return node.Category == TreeNodeCategory.File;
        }

        public static bool IsDirectory(this ITreeNode node)
        {
            return node.Category == TreeNodeCategory.Directory;
        }
    }
}
