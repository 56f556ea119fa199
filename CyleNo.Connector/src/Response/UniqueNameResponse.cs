/*
 * Reply carrying a unique name and, when there is one, the item it conflicted with. Both visitors
 * act only when ConflictItem is set, and a null conflict is left out of the JSON.
 */
using Newtonsoft.Json;

using CyleNo.Connector.Model;

namespace CyleNo.Connector.Response
{
    public class UniqueNameResponse : JSONResponse
    {
        [JsonProperty("name")]
        public string UniqueName { get; set; }

        [JsonProperty("conflict", NullValueHandling = NullValueHandling.Ignore)]
        public ObjectModel ConflictItem { get; set; }

        public override void Accept(IResponseModelVisitor modelVisitor)
        {
            if (ConflictItem != null)
            {
                modelVisitor.Apply(ConflictItem);
            }
        }

        public override void Accept(IResponseVisitor vistor)
        {
            if (ConflictItem != null)
            {
                // Hash and ParentHash are rewritten, with the item's Id and PId passed alongside
                // each.
                ConflictItem.Hash = vistor.Apply(ConflictItem.Hash, ConflictItem.Id);
                ConflictItem.ParentHash = vistor.Apply(ConflictItem.ParentHash, ConflictItem.PId);
            }
        }
    }
}
