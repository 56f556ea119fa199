/*
 * Carries a revision log as JSON: a map of states, each naming a node by hash and carrying a blob
 * id, and a sequence of actions, each a transition from one state id to another with a timestamp,
 * operation code and user id. The hash-visitor pass rewrites each state's NodeHash from its
 * current value and its NodeId, which stays out of the JSON. Actions are left untouched by that
 * pass, and the model-visitor pass does nothing.
 */
using CyleNo.Connector.Response;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CyleNo.Connector.Features
{
    [JsonObject]
    public class RevisionLogResponse : JSONResponse
    {
        // 中間状態表現
        [JsonProperty("states")]
        public Dictionary<long, StateDef> States { get; set; }

        // 遷移表現
        [JsonProperty("actions")]
        public IEnumerable<ActionDef> Actions { get; set; }

        public RevisionLogResponse(Dictionary<long, StateDef> states, IEnumerable<ActionDef> actions)
        {
            this.States = states;
            this.Actions = actions;
        }

        /// <summary>
        /// States must not be null. The loop only assigns properties on the values and never adds
        /// or removes keys, so changing them while iterating the dictionary is allowed.
        /// </summary>
        public override void Accept(IResponseVisitor vistor)
        {
            foreach (var pair in States)
            {
                pair.Value.NodeHash = vistor.Apply(pair.Value.NodeHash, pair.Value.NodeId);
            }
        }

        public override void Accept(IResponseModelVisitor modelVisitor)
        {
        }

        /// <summary>
        /// NodeHash is the only member with a public setter, so it is the only field the visitor
        /// can replace.
        /// </summary>
        public class StateDef
        {
            [JsonProperty("stateId")]
            public long StateId { get; private set; }

            [JsonIgnore]
            public long NodeId { get; private set; }


            [JsonProperty("hash")]
            public string NodeHash { get; set; }

            [JsonProperty("name")]
            public string Name { get; private set; }

            [JsonProperty("blobId")]
            public long BlobId { get; private set; }

            public StateDef(long stateId, long nodeId, string nodeHash, string name, long blobId)
            {
                this.StateId = stateId;
                this.NodeId = nodeId;
                this.Name = name;
                this.BlobId = blobId;
                this.NodeHash = nodeHash;
            }
        }

        public class ActionDef
        {
            [JsonProperty("timestamp")]
            public DateTime TimeStamp { get; private set; }

            /// <summary>
            /// The operation code is written to JSON under the name actionId.
            /// </summary>
            [JsonProperty("actionId")]
            public short Operation { get; private set; }

            [JsonProperty("userId")]
            public long UserId { get; private set; }

            [JsonProperty("userName")]
            public long UserName { get; private set; }

            [JsonProperty("fromStateId")]
            public long FromStateId { get; private set; }

            [JsonProperty("toStateId")]
            public long ToStateId { get; private set; }

            /// <summary>
            /// Arguments come in op, timestamp, from, to, user order, which differs from the
            /// property layout.
            /// </summary>
            public ActionDef(short op, DateTime timestamp, long fromStateId, long toStateId, long userId)
            {
                this.Operation = op;
                this.TimeStamp = timestamp;
                this.FromStateId = fromStateId;
                this.ToStateId = toStateId;
                this.UserId = userId;
            }
        }
    }
}
