/*
 * Lists one directory: Cwd, a page of sub items from the base class, and an optional tree of
 * items, plus a revision number marked obsolete. Both Accept overloads walk Cwd, then SubItems,
 * then TreeItems, and skip any of them that is null. The response visitor remaps each hash and
 * parent hash, and the model visitor receives each item.
 */
using System;
using System.Collections.Generic;
using CyleNo.Connector.Model;
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public class ListResponse : GenericListResponse<ObjectModel>
    {
        #region Members
        [JsonProperty("cwd")]
        public DirectoryModel Cwd { get; set; }
        [JsonProperty("tree")]
        public IEnumerable<ObjectModel> TreeItems { get; set; }
        [JsonProperty("revision"), Obsolete("Please use revisonState instead")]
        public long Revision { get; set; }
        #endregion

        #region Ctors
        /// <summary>
        /// Cwd, SubItems and TreeItems all start null here, which is why both Accept overloads test
        /// each one before use.
        /// </summary>
        public ListResponse()
            : base() { }
        #endregion

        #region Implementation of IResponse
        public override void Accept(IResponseVisitor vistor)
        {
            if (Cwd != null)
            {
                Cwd.Hash = vistor.Apply(Cwd.Hash, Cwd.Id);
                Cwd.ParentHash = vistor.Apply(Cwd.ParentHash, Cwd.PId);
            }
            if (SubItems != null)
            {
                foreach (var itm in SubItems)
                {
                    itm.Hash = vistor.Apply(itm.Hash, itm.Id);
                    itm.ParentHash = vistor.Apply(itm.ParentHash, itm.PId);
                }
            }

            if (TreeItems != null)
            {
                foreach (var itm in TreeItems)
                {
                    itm.Hash = vistor.Apply(itm.Hash, itm.Id);
                    itm.ParentHash = vistor.Apply(itm.ParentHash, itm.PId);
                }
            }
        }
        public override void Accept(IResponseModelVisitor modelVisitor)
        {
            if (Cwd != null)
            {
                // Unlike InitSysResponse, Cwd is handed to the model visitor here as well.
                modelVisitor.Apply(Cwd);
            }
            if (SubItems != null)
            {
                foreach (var itm in SubItems)
                {
                    modelVisitor.Apply(itm);
                }
            }

            if (TreeItems != null)
            {
                foreach (var itm in TreeItems)
                {
                    modelVisitor.Apply(itm);
                }
            }
        }
        #endregion
    }
}
