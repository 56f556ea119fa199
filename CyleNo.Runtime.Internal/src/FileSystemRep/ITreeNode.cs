using System.Collections.Generic;

namespace CyleNo.Runtime.Internal.FileSystemRep
{
    /// <summary>
    /// Holds the property sets and group membership for one node in the tree.
    /// </summary>
    public interface ITreeNode : ITreeNodeBase
    {
        IShareLinkProperty ShareLinkProperty { get; }

        IBlobProperty BlobProperty { get; }

        ISnapshotProperty SnapshotProperty { get; }

        IGeneralProperty GeneralProperty { get; }

        IEnumerable<IGlobalGroupMember> GlobalGroupMembers { get; }

        IEnumerable<ILocalGroupMember> LocalGroupMembers { get; }

        /// <summary>
        /// Represents the latest revision which has modified this node
        /// </summary>
        long Revision { get; set; }

        /// <summary>
        /// Mime of the file - refer to the Content
        /// </summary>
        string Mime { get; }

        /// <summary>
        /// 如果这个节点被加到树里了，把这项设置为true. 以防无限递归调用add操作
        /// </summary>
        bool InTree { get; set; }

        void UpdateGeneralProperty(IGeneralProperty generalProp);

        void UpdateShareProperty(IShareLinkProperty shareProp);

        void UpdateBlobProperty(IBlobProperty blobProp);

        void UpdateSnapshotProperty(ISnapshotProperty snapshotProp);

        /// <summary>
        /// keys: global group IDs
        /// </summary>
        /// <param name="members"></param>
        void UpdateGlobalGroupMembers(List<IGlobalGroupMember> members);

        /// <summary>
        /// keys: local group IDs
        /// </summary>
        /// <param name="members"></param>
        void UpdateLocalGroupMembers(List<ILocalGroupMember> members);


        void RemoveGlobalGroupMember(IGlobalGroupMember member);
        void AddGlobalGroupMember(IGlobalGroupMember member);


        void RemoveLocalGroupMember(ILocalGroupMember member);
        void AddLocalGroupMember(ILocalGroupMember member);
    }
}
