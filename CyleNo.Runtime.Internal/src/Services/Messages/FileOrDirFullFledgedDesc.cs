/*
 * Bundles a tree node with its general, share, snapshot and blob properties and its local and
 * global group members into one description whose properties can be set only from inside the
 * class. The properties are passed separately and are not read from the node's own members, so
 * they can differ from node.GeneralProperty and the node's other members.
 */
using System.Collections.Generic;
using CyleNo.Runtime.Internal.Services.Response;
using CyleNo.Runtime.Internal.FileSystemRep;

namespace CyleNo.Runtime.Internal.Services.Messages
{
    /// <summary>
    /// Represents all the information relevant to a given file
    /// </summary>
    public class FileOrDirFullFledgedDesc : IFileOrDirFullFledgedDesc
    {
        public FileOrDirFullFledgedDesc(ITreeNode node, IGeneralProperty generalProp, 
            IShareLinkProperty shareProp, ISnapshotProperty snapshotProp, IBlobProperty blobProp, 
            IEnumerable<ILocalGroupMember> localGroups, IEnumerable<IGlobalGroupMember> globalGroups)
        {
            // Each argument is stored as passed, with no null checks, so null inputs show up as
            // null properties.
            this.Node = node;
            this.GeneralProperty = generalProp;
            this.ShareProperty = shareProp;
            this.BlobProperty = blobProp;
            this.SnapshotProperty = snapshotProp;
            this.LocalGroups = localGroups;
            this.GlobalGroups = globalGroups;
        }


        public IBlobProperty BlobProperty { get; private set; }

        public IGeneralProperty GeneralProperty { get; private set; }

        /// <summary>
        /// Exposed as ITreeNodeBase even though an ITreeNode is stored, so callers need a cast to
        /// reach the tree-specific members.
        /// </summary>
        public ITreeNodeBase Node { get; private set; }
        public IShareLinkProperty ShareProperty { get; private set; }
        public ISnapshotProperty SnapshotProperty { get; private set; }

        public IEnumerable<ILocalGroupMember> LocalGroups { get; private set; }

        public IEnumerable<IGlobalGroupMember> GlobalGroups { get; private set; }
    }
}
