/*
 * Bundles what is known about one file or directory: its tree node, its general, share-link,
 * snapshot and blob properties, and its local and global group memberships.
 */
using System.Collections.Generic;
using CyleNo.Runtime.Internal.FileSystemRep;

namespace CyleNo.Runtime.Internal.Services.Messages
{
    public interface IFileOrDirFullFledgedDesc
    {
        ITreeNodeBase Node { get; }
        IGeneralProperty GeneralProperty { get; }
        IShareLinkProperty ShareProperty { get; }
        ISnapshotProperty SnapshotProperty { get; }
        IBlobProperty BlobProperty { get; }
        IEnumerable<ILocalGroupMember> LocalGroups { get; }
        IEnumerable<IGlobalGroupMember> GlobalGroups { get; }
    }
}
