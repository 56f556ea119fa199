namespace CyleNo.WinApp.BLL.Utilities
{
    /// <summary>
    /// Visitor callback for a tree traversal
    /// Reference: http://en.wikipedia.org/wiki/Tree_traversal
    /// </summary>
    /// <param name="nodeData"></param>
    /// <param name="depth"></param>
    public delegate void TreeNodeVisitor<T>(T nodeData, int depth);
}
