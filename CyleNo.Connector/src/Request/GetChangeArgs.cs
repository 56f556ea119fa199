/*
 * Request arguments giving one target's starting revisions for file, global group and share link
 * changes.
 */
namespace CyleNo.Connector.Request
{
    public class GetChangeArgs: OneTargetArgs
    {
        public long startRevision { get; set; }
        public long startGlobalGroupRevision { get; set; }
        public long startSharelinkRevision { get; set; }
    }
}
