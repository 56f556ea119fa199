using System.Collections.Generic;
using CyleNo.DataModeling.Internal.FileSystemDB;

namespace CyleNo.Runtime.Internal.Services
{
    /// <summary>
    /// The provided functionalities for manipulating share link records.
    /// </summary>
    public interface IShareLinkPermissionRecords
    {
        /// <summary>
        /// Get the latest state of Share Link Private Permission 'Record' for the given SharelinkNodeID
        /// </summary>
        /// <param name="sharedNodeID">the ID of the shared node</param>
        IPermission4ShareLink GetCurrentState(string accountGUID, long sharedNodeID);

        /// <summary>
        /// Get the latest state of Share Link Private Permission 'Record' for each of given SharelinkNodeID
        /// </summary>
        /// <param name="shareNodeIDs">the IDs of the shared nodes</param>
        [System.Obsolete("We may not need this")]
        IEnumerable<System.Tuple<long, IPermission4ShareLink>> GetCurrentStates(string accountGUID,
            IEnumerable<long> shareNodeIDs);

        /// <summary>
        /// Obtain an object.
        /// </summary>
        INodeShareLink GetCurrentStateByGuid(string accountGUID, string guid);

        /// <summary>
        /// Determine whether a node can be accessed thru a certain object.
        /// </summary>
        /// <param name="accountGUID">the account Guid.</param>
        /// <param name="sharedNodeID">the scope in which the node is accessed.</param>
        /// <param name="accessedObjectIDs">the objects which are being accessed.</param>
        bool ValidateAccessibility(string accountGUID, long sharedNodeID, IEnumerable<long> accessedObjectIDs);

        /// <summary>
        /// Created a record of visited share link.
        /// </summary>
        void CreateVisitedShareLink(string accountGUID, string guid, string accessCode, string ownerGUID);

        /// <summary>
        /// Look for a visited share link.
        /// </summary>
        /// <param name="ownerGUID">[out]the target shared the share link with this account.</param>
        /// <param name="accessCode">[out]the access code of the share link.</param>
        void LookforVisitedShareLink(string accountGUID, string guid, out string ownerGUID, out string accessCode);

        /// <summary>
        /// Retrieve all visited share links.
        /// </summary>
        IEnumerable<IVisitedShareLink> GetVisitedShareLinks(string accountGUID);

        /// <summary>
        /// Removes the visited share link record that has this guid for the account.
        /// </summary>
        void DeleteVisitedShareLink(string accountGUID, string guid);
    }
}
