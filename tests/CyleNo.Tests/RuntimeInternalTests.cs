/*
 * Tests the in-memory tree using minimal node and edge classes in which only IDs, categories and
 * endpoints carry meaning. It checks lookup by id, ordered children, child counts and parent
 * lookup. It also checks that an edge can be added once its target vertex is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleNo.Runtime.Internal.FileSystemRep;
using Xunit;

namespace CyleNo.Tests
{
    public class RuntimeInternalTests
    {
        /// <summary>
        /// Everything but ID and Category returns null or a default, updates do nothing, and
        /// equality is by reference, so two Nodes with the same ID are different nodes.
        /// </summary>
        private class Node : ITreeNode
        {
            public Node(long id, TreeNodeCategory category) { ID = id; Category = category; }
            public long ID { get; }
            public TreeNodeCategory Category { get; }
            public bool InTree { get; set; }
            public long Revision { get; set; }
            public string Name => null;
            public string Extension => null;
            public DateTime CreatedOn => default(DateTime);
            public long BasedOn => 0;
            public string Mime => null;
            public IShareLinkProperty ShareLinkProperty => null;
            public IBlobProperty BlobProperty => null;
            public ISnapshotProperty SnapshotProperty => null;
            public IGeneralProperty GeneralProperty => null;
            public IEnumerable<IGlobalGroupMember> GlobalGroupMembers => null;
            public IEnumerable<ILocalGroupMember> LocalGroupMembers => null;
            public bool Equals(ITreeNodeBase other) { return ReferenceEquals(this, other); }
            public void UpdateGeneralProperty(IGeneralProperty generalProp) { }
            public void UpdateShareProperty(IShareLinkProperty shareProp) { }
            public void UpdateBlobProperty(IBlobProperty blobProp) { }
            public void UpdateSnapshotProperty(ISnapshotProperty snapshotProp) { }
            public void UpdateGlobalGroupMembers(List<IGlobalGroupMember> members) { }
            public void UpdateLocalGroupMembers(List<ILocalGroupMember> members) { }
            public void RemoveGlobalGroupMember(IGlobalGroupMember member) { }
            public void AddGlobalGroupMember(IGlobalGroupMember member) { }
            public void RemoveLocalGroupMember(ILocalGroupMember member) { }
            public void AddLocalGroupMember(ILocalGroupMember member) { }
        }

        /// <summary>
        /// Every edge is NodeToNode, starts at revision 0, has no end revision and is never dirty.
        /// </summary>
        private class Edge : ITreeEdge
        {
            public Edge(long id, ITreeNode source, ITreeNode target) { ID = id; Source = source; Target = target; }
            public long ID { get; }
            public ITreeNode Source { get; }
            public ITreeNode Target { get; }
            public TreeEdgeCategory Category => TreeEdgeCategory.NodeToNode;
            public bool InTree { get; set; }
            public long StartRevision => 0;
            public long? EndRevision => null;
            public bool IsDirty(long toRevisionId) { return false; }
            public bool Equals(ITreeEdge other) { return ReferenceEquals(this, other); }
        }

        [Fact]
        public void TreeAnswersNodesChildrenAndParents()
        {
            var root = new Node(1, TreeNodeCategory.Directory);
            var a = new Node(2, TreeNodeCategory.File);
            var b = new Node(3, TreeNodeCategory.Directory);
            var tree = new TreeImpl();
            tree.AddVertex(root);
            tree.AddVertex(a);
            tree.AddVertex(b);
            tree.AddEdge(new Edge(10, root, a));
            tree.AddEdge(new Edge(11, root, b));

            Assert.Same(a, tree.GetNode(2));
            // Children are compared in order, so they are expected in the order their edges were
            // added: a, then b.
            Assert.Equal(new[] { a, b }, tree.Children(root).Select(e => e.Target));
            Assert.Equal(0, tree.ChildrenCount(a));
            // A node that was never added gives -1, unlike the leaf a, which gives 0.
            Assert.Equal(-1, tree.ChildrenCount(new Node(4, TreeNodeCategory.File)));
            Assert.Same(root, tree.GetParent(3));
            // The root has no incoming edge, so no parent is found.
            Assert.Null(tree.GetParent(1));

            var c = new Node(5, TreeNodeCategory.File);
            var toC = new Edge(12, b, c);
            // Record.Exception captures any throw and the result is ignored, so either a throw or
            // a false return is accepted while c is not yet a vertex.
            Record.Exception(() => tree.AddEdge(toC));
            tree.AddVertex(c);
            Assert.True(tree.AddEdge(toC));
            Assert.Same(b, tree.GetParent(5));
        }

        [Fact]
        public void TreeOpHelperTellsFilesFromFolders()
        {
            var file = new Node(1, TreeNodeCategory.File);
            var dir = new Node(2, TreeNodeCategory.Directory);

            // IsFile and IsDirectory are decided by the node's Category alone.
            Assert.True(file.IsFile() && !file.IsDirectory());
            Assert.True(dir.IsDirectory() && !dir.IsFile());
        }
    }
}
