/*
 * Request arguments granting a permission byte on one target, optionally recursively.
 */
namespace CyleNo.Connector.Request
{
    public class GrantPermissionArgs : OneTargetArgs
    {
        public byte permission { get; set; }
        public bool canRecursive { get; set; }
    }
}
