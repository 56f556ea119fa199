/*
 * Request arguments for listing one target: ordering, optional descending, folder and forceSync
 * switches, paging through offset and length, and keyword and filter text.
 */
namespace CyleNo.Connector.Request
{
    public class ListArgs : OneTargetArgs
    {
        public int orderBy { get; set; }
        public int? desc { get; set; }
        public int? folder { get; set; }
        public int offset { get; set; }
        public int length { get; set; }
        public string keyword { get; set; }
        public string filter { get; set; }
        public int? forceSync { get; set; }
    }
}
