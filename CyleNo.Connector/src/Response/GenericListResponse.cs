/*
 * Base for paged list responses. SubItems, serialized as files, holds one page of T, with Offset,
 * Total and a Last flag describing where that page sits.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using CyleNo.Connector.Model;
using Newtonsoft.Json.Linq;

namespace CyleNo.Connector.Response
{
    public abstract class GenericListResponse<T> : RevisionStateResponse
    {
        [JsonProperty("files")]
        public IEnumerable<T> SubItems { get; set; }

        [JsonProperty("offset")]
        public int Offset { get; set; }
        [JsonProperty("last")]
        public bool Last { get; set; }
        [JsonProperty("total")]
        public int Total { get; set; }
    }
}
