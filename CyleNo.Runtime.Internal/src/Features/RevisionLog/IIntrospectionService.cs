using System;
using System.Collections.Generic;
using CyleNo.Runtime.Internal.FileSystemRep;

namespace CyleNo.Runtime.Internal.Features.RevisionLog
{
    /// <summary>
    /// Introspection service provides diagnostics service to the API caller,
    /// given the instantiation of an application level object, trace back all history 
    /// and return an DOM of the item.
    /// </summary>
    public interface IIntrospectionService
    {
        /// <summary>
        /// The isDir flag tells the service whether the id names a directory or a file.
        /// </summary>
        ITreeNodeLog AnalyzeFileItemLog(string accountGUID, long nodeId, bool isDir);
    }

    public interface ITreeNodeLog
    {
        /// <summary>
        /// States are keyed by state id, which transitions reference through their from and to ids.
        /// </summary>
        Dictionary<long, ITreeNodeState> StateDictionary { get; }
        IList<ITreeNodeTransition> Transitions { get; }
    }


    public interface ITreeNodeState
    {
        long StateId { get; }
        long NodeId { get; }
        long TreeRevision { get; }
        string Name { get; }
        long ParentId { get; }
        long BlobId { get; }
    }


    public interface ITreeNodeTransition
    {
        DateTime OccuredOn { get; }
        FileOperationEnum Operation { get; }
        long UserId { get; }
        long FromStateId { get; }
        long ToStateId { get; }
    }
}
