/*
 * Share link reply mapping each link key to its ShareLinkInfo; the response visitor rewrites the
 * keys before MaybeFailure's Accept runs.
 */
using Newtonsoft.Json;

using CyleNo.Runtime.Interfaces.Responses;
using System.Collections.Generic;

namespace CyleNo.Connector.Response
{
    public class ShareLinkResponse: MaybeFailure
    {
        [JsonProperty("details")]
        public IDictionary<string, ShareLinkInfo> Details { get; set; }

        public ShareLinkResponse()
        {
            Details = new Dictionary<string, ShareLinkInfo>();
        }

        public override void Accept(IResponseVisitor vistor)
        {
            // A fresh dictionary is filled because Details cannot be changed while it is
            // enumerated; keys that map to the same result make Add throw.
            IDictionary<string, ShareLinkInfo> origDetails = Details;
            Details = new Dictionary<string, ShareLinkInfo>();
            foreach (var entry in origDetails)
            {
                Details.Add(vistor.Apply(entry.Key), entry.Value);
            }
            base.Accept(vistor);
        }

        public override void Accept(IResponseModelVisitor modelVisitor)
        {
            base.Accept(modelVisitor);
        }
    }
}
