using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    /// <summary>
    /// Batch delete reply: removed names, plus per-item failures from the base.
    /// </summary>
    public class RemoveItemResponse : MaybeFailure, Response.IRemovedItems
    {
        public RemoveItemResponse()
        {
            this.Removed = new List<string>();
        }


        [JsonProperty("removed")]
        public IList<string> Removed { get; set; }
        #region Implementation of IResponse
        public override void Accept(IResponseVisitor vistor)
        {
            // Replaced with remapped names (id 0) before the base remaps failure names.
            this.Removed = this.Removed.Select(x => vistor.Apply(x, 0)).ToList();
            base.Accept(vistor);
        }
        public override void Accept(IResponseModelVisitor modelVisitor)
        {
            base.Accept(modelVisitor);
        }
        /// <summary>
        /// aggregator must be a RemoveItemResponse. This response's names go after the aggregator's.
        /// </summary>
        public override IResponse Union(IResponse aggregator)
        {
            var a = aggregator as RemoveItemResponse;

            foreach (var name in this.Removed)
            {
                a.Removed.Add(name);
            }

            return base.Union(aggregator);
        }
        #endregion
    }
}
