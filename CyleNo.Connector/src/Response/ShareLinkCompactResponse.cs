/*
 * Share link reply holding per-link URLs, optional permissions and access code, and an access
 * level. The response visitor rewrites the URL keys and then defers to MaybeFailure, while the
 * model visitor is simply forwarded.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace CyleNo.Connector.Response
{
    public class ShareLinkCompactResponse: MaybeFailure
    {
        [JsonProperty("permissions", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, int> Permissions { get; set; }

        [JsonProperty("urls")]
        public Dictionary<string, string> Urls { get; set; }

        [JsonProperty("accessLevel")]
        public int AccessLevel { get; set; }

        [JsonProperty("accessCode", NullValueHandling = NullValueHandling.Ignore)]
        public string AccessCode { get; set; }

        public ShareLinkCompactResponse()
        {
            Urls = new Dictionary<string, string>();
        }

        /// <summary>
        /// Fills a new dictionary instead of editing Urls while enumerating it, and leaves the
        /// values unchanged. If two keys map to the same result, Dictionary.Add throws
        /// ArgumentException. Permissions keys are not rewritten.
        /// </summary>
        public override void Accept(IResponseVisitor vistor)
        {
            Dictionary<string, string> origUrls = Urls;
            this.Urls = new Dictionary<string, string>();
            foreach (var entry in origUrls)
            {
                Urls.Add(vistor.Apply(entry.Key), entry.Value);
            }
            base.Accept(vistor);
        }

        public override void Accept(IResponseModelVisitor modelVisitor)
        {
            base.Accept(modelVisitor);
        }
    }
}
