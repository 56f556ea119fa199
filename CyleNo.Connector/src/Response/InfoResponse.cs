/*
 * Wraps a single item together with revision state; the one-argument constructor falls back to
 * RevisionStateImpl.DefaultInstance. Accept remaps the item's hash and parent hash, or passes the
 * item to a model visitor.
 */
using Newtonsoft.Json;
using CyleNo.Connector.Model;

namespace CyleNo.Connector.Response
{
    public class InfoResponse : RevisionStateResponse
    {
        [JsonProperty("item")]
        public ObjectModel Item { get; protected set; }

        #region Ctors

        public InfoResponse() { }

        public InfoResponse(ObjectModel item, IHasRevisionState state) : base(state)
        {
            this.Item = item;
        }

        public InfoResponse(ObjectModel item) : this(item, RevisionStateImpl.DefaultInstance) { }

        #endregion

        #region Implementation of IResponse
        public override void Accept(IResponseVisitor vistor)
        {
            // Item must be set before either Accept runs. The item constructors set it, while the
            // parameterless one leaves it null.
            Item.Hash = vistor.Apply(Item.Hash, Item.Id);
            Item.ParentHash = vistor.Apply(Item.ParentHash, Item.PId);

        }
        public override void Accept(IResponseModelVisitor modelVisitor)
        {
            modelVisitor.Apply(Item);

        }
        #endregion
    }
}
