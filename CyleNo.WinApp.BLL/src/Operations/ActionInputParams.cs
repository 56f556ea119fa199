using System;
using CyleNo.WinApp.BLL.Events;
using CyleNo.WinApp.BLL.Repository;

namespace CyleNo.WinApp.BLL.Operations
{
    /// <summary>
    /// A bag of values passed to a single sync action. Every property is optional, and nothing here
    /// checks that they agree with each other.
    /// </summary>
    public class ActionInputParams
    {
        #region Properties

        public TaskProperty TaskProp { get; set; }

        public string TargetFullPath { get; set; }
        public string OriginalFullPath { get; set; }

        /// <summary>
        /// Temporary properties which added for some special situation: for example, there's a new path add operation
        /// which task's targetpath and task have not be updated yet.
        /// </summary>
        public bool IsTargetExist { get; set; }

        /// <summary>
        /// Together with IsOrignalExist, this records existence as set by whoever builds this
        /// object, which can differ from what the matching Metadata property suggests.
        /// </summary>
        public bool IsParentExist { get; set; }
        public bool IsOrignalExist { get; set; }

        public SyncMetadata TargetMetadata { get; set; }
        public SyncMetadata ParentMetadata { get; set; }
        public SyncMetadata OriginalMetadata { get; set; }
        public string MetadataRepoId { get; set; }
        public string TargetMD5 { get; set; }
        public string OriginalMD5 { get; set; }
        /// <summary>
        /// DateTime defaults to MinValue when unset, so a default value cannot be told apart from a
        /// real timestamp.
        /// </summary>
        public DateTime TargetTimeStamp { get; set; }
        public DateTime OriginalTimeStamp { get; set; }

        public SyncActivity ActivityLog { get; set; }

        #endregion Properties
    }
}
