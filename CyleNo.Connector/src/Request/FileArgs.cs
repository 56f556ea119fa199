/*
 * Request arguments for fetching one target; the nullable switches stay null unless the caller
 * sets them.
 */
namespace CyleNo.Connector.Request
{
    public class FileArgs : OneTargetArgs
    {
        public int? download { get; set; }
        public int? thumbnail { get; set; }
        public int? size { get; set; }
        public int? force { get; set; }
        public int? zip { get; set; }
        public string blob { get; set; }
    }
}
