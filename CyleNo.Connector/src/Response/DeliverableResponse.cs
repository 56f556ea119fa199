/*
 * Reports the outcome of delivering one target, identified by target and uuid. It holds a success
 * flag and error messages and, on the success path, a file path and name. The serialized errors
 * array is a view over the Errors collection, and target is the only value a response visitor
 * remaps.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public class DeliverableResponse : Connector.Response.JSONResponse
    {
        [JsonProperty("target", NullValueHandling=NullValueHandling.Ignore)]
        public string target { get; set; }
        /// <summary>
        /// Serialized from this private field while the public Success accessor is ignored by JSON,
        /// so the flag appears once, as success.
        /// </summary>
        [JsonProperty("success")]
        private bool success;
        [JsonIgnore]
        public bool Success { get { return success; } set { success = value; } }
        [JsonProperty("errors", NullValueHandling=NullValueHandling.Ignore)]
        public string[] errors { 
            // Builds a new array from Errors on each read. Setting it replaces Errors with a list
            // copied from the given array.
            get
            {
                return Errors.ToArray();
            } 
            set
            {
                Errors = value.ToList();
            }        
        }
        [JsonProperty("uuid", NullValueHandling=NullValueHandling.Ignore)]
        public string uuid { get; set; }

        [JsonIgnore]
        public ICollection<string> Errors { get; set; }
        [JsonIgnore]
        public string FilePath { get; set; }
        [JsonIgnore]
        public string FileName { get; set; }

        public DeliverableResponse()
            : base() 
        { 
            Errors = new List<string>(); 
        }

        public DeliverableResponse(string target, string uuid)
        {
            this.Errors = new List<string>();
            this.target = target;
            this.uuid = uuid;
        }
        public DeliverableResponse(string target, string uuid, bool isSuccess, string error = null)
             : this(target, uuid) 
        {
            success = isSuccess;
            // A null error leaves Errors empty, so a failure can be reported with no message.
            if (error != null)
                Errors.Add(error);
        }
        public DeliverableResponse(string target, string uuid, string filepath, string filename)
            : this(target, uuid)
        {
            // This overload always marks success and stores the file details; failures go through
            // the isSuccess overload.
            success = true;
            this.FileName = filename;
            this.FilePath = filepath;
        }

        public override void Accept(IResponseVisitor vistor)
        {
            this.target = vistor.Apply(this.target, 0);
        }
        public override void Accept(IResponseModelVisitor modelVisitor)
        {
        }
    }
}
