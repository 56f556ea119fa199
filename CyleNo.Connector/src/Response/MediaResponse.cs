/*
 * Pages media results as pairs of an object and its media model. Both visitors touch only Item1,
 * the ObjectModel: one remaps its hash and parent hash, the other receives it. Item2 is left
 * alone, and a null SubItems is skipped.
 */
using System;
using Newtonsoft.Json;
using CyleNo.Connector.Model;

namespace CyleNo.Connector.Response
{
    public class MediaResponse : GenericListResponse<Tuple<ObjectModel, MediaModel>> 
    {
        #region Implementation of IResponse
        public override void Accept(IResponseVisitor vistor)
        {
            if (SubItems != null)
            {
                foreach (var itm in SubItems)
                {
                    var e = itm.Item1;
                    e.Hash = vistor.Apply(e.Hash, e.Id);
                    e.ParentHash = vistor.Apply(e.ParentHash, e.PId);
                }
            }
        }

        public override void Accept(IResponseModelVisitor modelVisitor)
        {
            if (SubItems != null)
            {
                foreach (var itm in SubItems)
                {
                    var e = itm.Item1;
                    modelVisitor.Apply(e);
                }
            }
        }
        #endregion
    }
}
