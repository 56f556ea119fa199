/*
 * Extends the added-item response with deleted items, share link and global group change sets, and
 * revision counters. Accept runs the base first, so added items and failure names are remapped
 * before deleted items and change-set hashes. Change-set entries are keyed by NodeId rather than
 * Id. Union folds the deleted items into an aggregator and then passes it to the base, which
 * merges added items, failures and errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using CyleNo.Connector.Model;

namespace CyleNo.Connector.Response
{
    public class ChangeItemsResponse : AddItemResponse
    {
        #region Members
        /// <summary>
        /// All three lists are created empty in the constructor and exposed only through getters,
        /// so callers fill them in place rather than replacing them.
        /// </summary>
        List<Model.ObjectModel> _deleted;
        List<SharelinkProperty> _sharelinkChangeSet;
        List<GlobalGroupMember> _globalGroupChangeSet;

        [JsonProperty("deleted")]
        public IList<Model.ObjectModel> Deleted
        {
            get { return _deleted; }
        }

        [JsonProperty("sharelinkChangeSet")]
        public IList<SharelinkProperty> SharelinkChangeSet
        {
            get { return _sharelinkChangeSet; }
        }

        [JsonProperty("globalGroupChangeSet")]
        public IList<GlobalGroupMember> GlobalGroupChangeSet
        {
            get { return _globalGroupChangeSet; }
        }

        // It is undesirable to have more than one revision identifiers in a singler response. Remove these properties after making sure that all queries admit state object.

        [JsonProperty("revisionID"), Obsolete("Please use revisonState instead")]
        public long RevisionID { get; set; }
        [JsonProperty("fileCount"), Obsolete("Please use revisonState instead")]
        public int FileCount { get; set; }
        [JsonProperty("folderCount"),Obsolete("Please use revisonState instead")]
        public int FolderCount { get; set; }
        /// <summary>
        /// Unlike the neighbouring counters, SnapshotUsage carries no Obsolete mark.
        /// </summary>
        [JsonProperty("snapshotUsage")]
        public long SnapshotUsage { get; set; }
        [JsonProperty("trashUsage"), Obsolete("Please use revisonState instead")]
        public long TrashUsage { get; set; }

        #endregion

        #region Ctors
        public ChangeItemsResponse()
        {
            this._deleted = new List<Model.ObjectModel>();
            this._sharelinkChangeSet = new List<SharelinkProperty>();
            this._globalGroupChangeSet = new List<GlobalGroupMember>();
        }
        #endregion

        #region Implementation of IResponse
        public override void Accept(IResponseVisitor vistor)
        {
            // Runs first, so the base loops over added items and failure names before the deleted
            // list is touched.
            base.Accept(vistor);


            foreach (var itm in this.Deleted)
            {
                itm.Hash = vistor.Apply(itm.Hash, itm.Id);
                itm.ParentHash = vistor.Apply(itm.ParentHash, itm.PId);
            }

            // Change-set entries have no parent hash, so only Hash is remapped here, keyed by
            // NodeId.
            foreach (var st in this._sharelinkChangeSet)
            {
                st.Hash = vistor.Apply(st.Hash, st.NodeId);
            }

            foreach (var st in this._globalGroupChangeSet)
            {
                st.Hash = vistor.Apply(st.Hash, st.NodeId);
            }
        }
        public override void Accept(IResponseModelVisitor modelVisitor)
        {
            base.Accept(modelVisitor);

            foreach (var itm in this.Deleted)
            {
                modelVisitor.Apply(itm);
            }
        }
        public override IResponse Union(IResponse aggregator)
        {
            // The aggregator must be a ChangeItemsResponse. This response's deleted items go after
            // the aggregator's; the two change sets are not appended here.
            var a = aggregator as ChangeItemsResponse;

            a._deleted.AddRange(this._deleted);

            return base.Union(aggregator);
        }
        #endregion
    }
}
