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
            // Replaced with a new list of remapped names, all with id 0. Union is inherited, so
            // Succeeded is not merged.
            this.Succeeded = this.Succeeded.Select(x => vistor.Apply(x, 0)).ToList();
            base.Accept(vistor);
        }
        public override void Accept(IResponseModelVisitor modelVisitor)
        {
            base.Accept(modelVisitor);
        }
        #endregion
    }
}
