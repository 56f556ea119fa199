namespace CyleNo.Runtime.Internal.FileSystemRep
{
    /// <summary>
    /// Mirrors the global member, but keyed to a user rather than a user group.
    /// </summary>
    public interface ILocalGroupMember
    {
        /// <summary>
        /// Represents the unique ID of the LocalGroupMember object
        /// </summary>
        long ID { get; }

        /// <summary>
        /// Represents the unique ID of the HostNode object
        /// </summary>
        long NodeID { get; }

        /// <summary>
        /// Represents ID of the UserGroup object
        /// </summary>
        long GroupID { get; }

        /// <summary>
        /// Represents the permission value bit field
        /// </summary>
        byte Permission { get; }

        /// <summary>
        /// Represents the AsscoiatedProviderID of the UserGroup object
        /// </summary>
        int UserProviderID { get; }

        /// <summary>
        /// Represents the AssociatedUserGroupID of the UserGroup object
        /// </summary>
        long UserID { get; }

        /// <summary>
        /// When a user is deleted, it's want to delete all its related objects
        /// as what's happened in the server side, except that the physical delete (preform a batch deletion)
        /// will be done in the disk. Then this property name will not work. For convenience, rename
        /// this one to "IsDeleted"
        /// </summary>
        bool IsDeleted { get; }
    }
}
