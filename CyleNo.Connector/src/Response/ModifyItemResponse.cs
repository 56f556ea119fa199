using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    /// <summary>
    /// Batch modify reply: succeeded names, plus per-item failures from the base.
    /// </summary>
    public class ModifyItemResponse : MaybeFailure, Response.ISucceeded
    {
        public ModifyItemResponse()
        {
            this.Succeeded = new List<string>();
        }

        [JsonProperty("succeeded")]
        public IList<string> Succeeded { get; set; }

        #region Implementation of IResponse
        public override void Accept(IResponseVisitor vistor)
        {
            // Replaced with a new list of remapped names, all with id 0.
            this.Succeeded = this.Succeeded.Select(x => vistor.Apply(x, 0)).ToList();
            base.Accept(vistor);
        }
        public override void Accept(IResponseModelVisitor modelVisitor)
        {
            base.Accept(modelVisitor);
        }
        /// <summary>
        /// aggregator must be a ModifyItemResponse. This response's names go after the aggregator's.
        /// </summary>
        public override IResponse Union(IResponse aggregator)
        {
            var a = aggregator as ModifyItemResponse;

            foreach (var name in this.Succeeded)
            {
                a.Succeeded.Add(name);
            }

            return base.Union(aggregator);
        }
        #endregion
    }
}
