/*
 * Root of the response types. The constructor sets the version to 1.0, subclasses must implement
 * both visitor overloads, and the default Union returns the aggregator without adding anything
 * from this response.
 */
using System;
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public abstract class JSONResponse : IResponse
    {
        public JSONResponse() { Version = "1.0"; }

        [JsonProperty("cmd")]
        public string Command { get; set; }

        [JsonProperty("v")]
        public string Version { get; private set; }

        #region Implementation of IResponse


        public abstract void Accept(IResponseVisitor vistor);

        public abstract void Accept(IResponseModelVisitor modelVisitor);

        public virtual IResponse Union(IResponse aggregator)
        {
            return aggregator;
        }
        #endregion
    }
}
