using System.Collections.Generic;
using CyleNo.Runtime.Internal.Services.Messages;

namespace CyleNo.Runtime.Internal.Services.Response
{
    /// <summary>
    /// Ordered from the nearest parent outward toward the root.
    /// </summary>
    public class GetAncestorsResponse
    {
        /// <summary>
        /// The first element in the list is the parent of the requested node
        /// </summary>
        public IEnumerable<IFileOrDirFullFledgedDesc> Ancestors { get; set; }
    }
}
