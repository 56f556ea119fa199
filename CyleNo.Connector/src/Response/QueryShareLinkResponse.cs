/*
 * Reports a share link lookup as the linked item, a ShareStatus code and the owner id. Only the
 * response visitor does any work, remapping the item's hash and parent hash, so Model must be set
 * first. None of the three properties carries a JsonProperty name.
 */
using CyleNo.Connector.Model;
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public class QueryShareLinkResponse : JSONResponse
    {
        public enum ShareStatus
        {
            OK = 0,
            InvalidGuid = 1,
            NoLongerShared = 2,
            AccessLevelChanged = 3,
            AccessCodeChanged = 4,
            AccessCodeRequired = 5,
            InvalidGuidOwner = 6,
            FileDeleted = 11
        }

        public ObjectModel Model { get; set; }
        public ShareStatus Status { get; set; }
        public long OwnerID { get; set; }

        public override void Accept(IResponseVisitor vistor)
        {
            Model.Hash = vistor.Apply(Model.Hash, Model.Id);
            Model.ParentHash = vistor.Apply(Model.ParentHash, Model.PId);
        }
        public override void Accept(IResponseModelVisitor modelVisitor)
        {
        }
    }
}
