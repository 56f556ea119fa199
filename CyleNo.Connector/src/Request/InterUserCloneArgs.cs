using System.Collections.Generic;

namespace CyleNo.Connector.Request
{
    /// <summary>
    /// Request arguments for cloning another account's nodes into one target: the source account
    /// and node ids, an offset and length window, and count and size bounds.
    /// </summary>
    public class InterUserCloneArgs : OneTargetArgs
    {
        public string sourceAccountGUID { get; set; }
        public IEnumerable<long> sourceNodeIdList { get; set; }
        public int offset { get; set; }
        public int length { get; set; }
        public int counterBound { get; set; }
        public long sizeBound { get; set; }
    }
}
