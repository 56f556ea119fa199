namespace CyleNo.Runtime.Internal.FileSystemRep
{
    /// <summary>
    /// Holds both a group id and an associated user group id, which are separate values.
    /// </summary>
    public interface IGlobalGroupMember
    {
        /// <summary>
        /// Represents the unique ID of the GlobalGroupMember object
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
        int UserGroupProviderID { get; }

        /// <summary>
        /// Represents the AssociatedUserGroupID of the UserGroup object
        /// </summary>
        long UserGroupID { get; }

        bool IsDeleted { get; }
    }
}
