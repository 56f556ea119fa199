/*
 * Collects the names serialized as fnames, which AddRange appends. Neither visitor changes
 * anything. Union appends this response's names after the aggregator's and returns the aggregator,
 * which has to be a QSearchResponse.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public class QSearchResponse : JSONResponse
    {
        [JsonIgnore]
        List<string> _fNames;

        [JsonProperty("fnames")]
        public IEnumerable<string> FNames
        {
            get { return this._fNames; }
        }

        public QSearchResponse()
        {
            this._fNames = new List<string>();
        }

        /// <summary>
        /// Appends the names in the given order and keeps duplicates.
        /// </summary>
        public void AddRange(IEnumerable<string> names)
        {
            this._fNames.AddRange(names);
        }

        #region Implementation of IResponse
        public override void Accept(IResponseVisitor vistor)
        {
        }
        public override void Accept(IResponseModelVisitor modelVisitor)
        {
        }
        public override IResponse Union(IResponse aggregator)
        {
            var a = aggregator as QSearchResponse;

            a._fNames.AddRange(this._fNames);

            return a;
        }
        #endregion
    }
}
