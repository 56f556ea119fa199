using System;
using System.Collections.Generic;
using System.Linq;
using QuikGraph;

namespace CyleNo.Runtime.Internal.FileSystemRep
{
    /// <summary>
    /// Represents a tree structure, which is used for keeping consistency with server.
    /// It provides several convenience of search functionality.
    /// </summary>
    public class TreeImpl : AdjacencyGraph<ITreeNode, ITreeEdge>, ITreeElementPool
    {
        #region Implementation of [Quick]Graph
        
        /// <summary>
        /// An edge already marked as in the tree returns true without reaching the base graph, so
        /// repeated adds are harmless and never recurse.
        /// </summary>
        public override bool AddEdge(ITreeEdge e)
        {
            if (e.InTree)
            {
                return true;
            }

            // The flag is set before the base add so any re-entrant add of the same edge stops at
            // the check above; it is cleared again when the base add fails or throws.
            e.InTree = true;
            try
            {
                return e.InTree = base.AddEdge(e);
            }
            catch
            {
                e.InTree = false;
                throw;
            }
        }

        /// <summary>
        /// Same guard as for edges: a node already flagged as in the tree is reported added without
        /// touching the graph.
        /// </summary>
        public override bool AddVertex(ITreeNode v)
        {
            if (v.InTree)
            {
                return true;
            }

            v.InTree = true;
            return base.AddVertex(v);
        }

        #endregion

        #region Facade of [Quick]Graph
        
        /// <summary>
        /// Get a tree node with the unique ID, or null if not found
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ITreeNode GetNode(long id)
        {
            // Linear scan over all vertices, so lookup cost grows with the tree size; duplicate
            // ids return the first match.
            return this.Vertices.Where(x => x.ID == id).FirstOrDefault();
        }


        /// <summary>
        /// Get a edge with the unique ID, or null if not found
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ITreeEdge GetEdge(long id)
        {
            // Linear scan over all edges; with duplicate ids the first match wins.
            return this.Edges.Where(x => x.ID == id).FirstOrDefault();
        }


        /// <summary>
        /// Get the edges which link the node and its immediate descendants (kids) [might be null]
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public IEnumerable<ITreeEdge> Children(ITreeNode node)
        {
            IEnumerable<ITreeEdge> e;
            // The result of TryGetOutEdges is ignored, so for a node not in the graph this returns
            // null rather than an empty list.
            this.TryGetOutEdges(node, out e);
            return e;
        }

        /// <summary>
        /// Get the number of edges which link the node and its immediate descendants (kids), or -1 if there are none
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public int ChildrenCount(ITreeNode node)
        {
            IEnumerable<ITreeEdge> e = Children(node);
            // Returns -1 only for a node unknown to the graph; a known leaf yields 0.
            return e == null ? -1 : e.Count();
        }

        public T GetTypedNode<T>(long id) where T : class, ITreeNode
        {
            ITreeNode node = this.Vertices.Where(x => x.ID == id).FirstOrDefault();
            // A node of another type, or a missing node, both yield null.
            if (node is T)
            {
                return node as T;
            }

            return default(T);
        }



        /// <summary>
        /// For the given node, find the parent.
        /// To be precise, if the given id is the root, null is returned - root has no parent.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ITreeNode GetParent(long id)
        {
            // Scans every edge, including node-to-blob ones; the first edge targeting the id
            // decides the parent.
            ITreeEdge edge = this.Edges.Where(x => x.Target.ID == id).FirstOrDefault();
            if (edge == null)
            {
                return null;
            }

            return edge.Source;
        }

        #endregion
    }
}
