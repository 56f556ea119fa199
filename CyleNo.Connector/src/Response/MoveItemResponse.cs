/*
 * Adds the names removed by a move to the added items from AddItemResponse. Accept remaps added
 * items and failures through the base first, then replaces Removed with a new list of names
 * remapped with id 0. Union appends the removed names to the aggregator before the base merges the
 * rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public class MoveItemResponse : AddItemResponse, Response.IRemovedItems
    {
        List<String> _removed;

        [JsonProperty("removed")]
        public IList<string> Removed
        {
            get { return this._removed; }
        }
        #region Ctors
        public MoveItemResponse()
        {
            this._removed = new List<string>();
        }
        #endregion


        #region Implementation of IResponse
        public override void Accept(IResponseVisitor vistor)
        {
            base.Accept(vistor);
            _removed = this.Removed.Select(x => vistor.Apply(x, 0)).ToList();
        }
        public override IResponse Union(IResponse aggregator)
        {
            var a = aggregator as MoveItemResponse;

            a._removed.AddRange(this._removed);

            return base.Union(aggregator);
        }
        #endregion
    }
}
