/*
 * Request arguments for one target's revision log, with a flag saying whether it is a directory.
 */
namespace CyleNo.Connector.Request
{
    public class RevisionLogArgs: OneTargetArgs
    {
        public bool isDir { get; set; }
    }
}
