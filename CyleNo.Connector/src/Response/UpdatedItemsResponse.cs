/*
 * Reply listing changed items together with a revision state. The constructor copies the items,
 * and the visitors rewrite each item's hashes or hand each item to the model visitor. Union merges
 * this reply's items into an aggregator.
 */
using Newtonsoft.Json;
using CyleNo.Connector.Model;

using System.Collections.Generic;

namespace CyleNo.Connector.Response
{
    public class UpdatedItemsResponse : RevisionStateResponse, IUpdatedItems
    {
        private List<ObjectModel> _updated;

        /// <summary>
        /// The new List copies the sequence, so later changes to items do not reach this response;
        /// a null items throws ArgumentNullException.
        /// </summary>
        public UpdatedItemsResponse(IEnumerable<ObjectModel> items)
        {
            _updated = new List<ObjectModel>(items);
        }
        public UpdatedItemsResponse()
        {
            _updated = new List<ObjectModel>();
        }

        /// <summary>
        /// Returns the live list rather than a copy, so adding or removing through it changes the
        /// response.
        /// </summary>
        [JsonProperty("updated")]
        public IList<ObjectModel> Updated { get { return _updated; } }

        public override void Accept(IResponseVisitor vistor)
        {
            foreach (var item in Updated)
            {
                item.Hash = vistor.Apply(item.Hash, item.Id);
                item.ParentHash = vistor.Apply(item.ParentHash, item.PId);
            }
        }

        public override void Accept(IResponseModelVisitor modelVisitor)
        {
            foreach (var item in Updated)
            {
                modelVisitor.Apply(item);
            }
        }

        /// <summary>
        /// Appends this reply's items to the aggregator's list and returns the aggregator with its
        /// own revision state; this reply is unchanged. For example, aggregator [a] and this [b, c]
        /// give [a, b, c]. An aggregator of another type makes the cast yield null, so the list
        /// access throws NullReferenceException.
        /// </summary>
        public override IResponse Union(IResponse aggregator)
        {
            UpdatedItemsResponse result = aggregator as UpdatedItemsResponse;
            result._updated.AddRange(_updated);
            return result;
        }
    }
}
