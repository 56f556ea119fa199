/*
 * Answers an initialization request with the current directory, a list of root items filled
 * through Add, and an options object that starts empty. The response visitor remaps Cwd, when it
 * is present, and every root item. The model visitor sees only the root items and never Cwd.
 */
using System.Collections.Generic;
using CyleNo.Connector.Model;
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public class InitSysResponse : RevisionStateResponse
    {
        [JsonProperty("cwd")]
        public ObjectModel Cwd { get; set; }
        /// <summary>
        /// Exposed read-only as RootItems, so Add is the only way to put items in.
        /// </summary>
        [JsonIgnore]
        private List<ObjectModel> _rootItems;
        [JsonProperty("roots")]
        public IEnumerable<ObjectModel> RootItems { get { return this._rootItems; } }
        [JsonProperty("options")]
        public OptionsModel Options { get; protected set; }

        #region Ctors

        public InitSysResponse(IHasRevisionState state) : base(state)
        {
            this._rootItems = new List<ObjectModel>();
            this.Options = new OptionsModel();
        }

        /// <summary>
        /// Delegates to the state constructor with RevisionStateImpl.DefaultInstance, so the
        /// parameterless form still creates the root list and the options.
        /// </summary>
        public InitSysResponse() : this(RevisionStateImpl.DefaultInstance) { }

        #endregion

        #region Interface implements
        public void Add(ObjectModel item)
        {
            this._rootItems.Add(item);
        }
        #endregion

        #region Implementation of IResponse
        public override void Accept(IResponseVisitor vistor)
        {
            // Cwd is optional, unlike the root list, so it is remapped only when set.
            if (Cwd != null)
            {
                Cwd.Hash = vistor.Apply(Cwd.Hash, Cwd.Id);
                Cwd.ParentHash = vistor.Apply(Cwd.ParentHash, Cwd.PId);
            }
            foreach (var itm in _rootItems)
            {
                itm.Hash = vistor.Apply(itm.Hash, itm.Id);
                itm.ParentHash = vistor.Apply(itm.ParentHash, itm.PId);
            }
        }
        public override void Accept(IResponseModelVisitor modelVisitor)
        {
            foreach (var itm in _rootItems)
            {
                modelVisitor.Apply(itm);
            }
        }
        #endregion
    }


}
