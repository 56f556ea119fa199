/*
 * Holds the latest share link revision and a sequence of tuples, each pairing a long with an
 * IShareLinkProperty.
 */
using System;
using System.Collections.Generic;
using CyleNo.Runtime.Internal.FileSystemRep;
using CyleNo.Runtime.Internal.Services.Messages;

namespace CyleNo.Runtime.Internal.Services.Response
{
    public class SharelinkDiffResponse
    {
        public long latestSharelinkRevision { get; set; }

        public IEnumerable<Tuple<long, IShareLinkProperty>> SharelinkDiff { get; set; }


    }
}
