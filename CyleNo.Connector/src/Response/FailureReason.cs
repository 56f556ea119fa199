/*
 * Holds a code, message, sub code and sub message for a failure, and both messages start empty.
 * The type is marked obsolete as an error, so any reference to it is a build error.
 */
using System;
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    [Obsolete("To be removed", true)]
    public class FailureReason
    {
        [JsonProperty("code")]
        public int Code { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("subCode")]
        public int SubCode { get; set; }
        [JsonProperty("subMessage")]
        public string SubMessage { get; set; }

        public FailureReason()
        {
            this.Message = string.Empty;
            this.SubMessage = string.Empty;
        }
    }
}
