/*
 * Carries the items a request added, on top of the failure lists from MaybeFailure. Accept first
 * remaps each added item's hash and parent hash through the visitor, or hands each item to a model
 * visitor, and then lets the base handle failures. Union appends this response's items to an
 * aggregator, so several partial responses fold into one.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public class AddItemResponse : MaybeFailure, Response.IAddedItems
    {
        #region Members

        /// <summary>
        /// Created empty in the constructor and exposed only through the Added getter, so callers
        /// add to this list rather than replace it.
        /// </summary>
        List<Model.ObjectModel> _added;

        [JsonProperty("added")]
        public IList<Model.ObjectModel> Added
        {
            get { return _added; }
        }

        #endregion

        #region Ctors
        public AddItemResponse()
        {
            this._added = new List<Model.ObjectModel>();
        }
        #endregion

        #region Implementation of IResponse
        public override void Accept(IResponseVisitor vistor)
        {
            foreach (var itm in this.Added)
            {
                itm.Hash = vistor.Apply(itm.Hash, itm.Id);
                itm.ParentHash = vistor.Apply(itm.ParentHash, itm.PId);
            }
            base.Accept(vistor);
        }
        public override void Accept(IResponseModelVisitor modelVisitor)
        {
            foreach (var itm in this.Added)
            {
                modelVisitor.Apply(itm);
            }
            base.Accept(modelVisitor);
        }
        public override IResponse Union(IResponse aggregator)
        {
            // The aggregator must be an AddItemResponse or a subclass of it, because its list is
            // appended to directly; this response's items go after the aggregator's.
            var a = aggregator as AddItemResponse;

            a._added.AddRange(this._added);

            return base.Union(aggregator);
        }
        #endregion
    }
}
