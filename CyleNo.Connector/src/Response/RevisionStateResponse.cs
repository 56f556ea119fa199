/*
 * Base for responses carrying a revision state under revisionState. The parameterless constructor
 * gives each response a fresh zeroed RevisionStateImpl, and the other constructor stores the given
 * state as it is, null included.
 */
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public abstract class RevisionStateResponse : JSONResponse
    {
        [JsonProperty("revisionState")]
        public IHasRevisionState RevisionStateDesc { get; set; }

        public RevisionStateResponse()
        {
            RevisionStateDesc = new RevisionStateImpl();
        }

        public RevisionStateResponse(IHasRevisionState state)
        {
            RevisionStateDesc = state;
        }
    }
}
