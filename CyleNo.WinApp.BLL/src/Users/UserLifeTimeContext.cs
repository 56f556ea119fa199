using System;
using CyleNo.WinApp.BLL.Repository;


namespace CyleNo.WinApp.BLL.Users
{
    /*
     * User life time context -> (1) user id; (2) account id; (3) root metadata 
     * These data maintains users' context information
     */

    /// <summary>
    /// This class holds some objects that are so irelevant to other objects
    /// (1) user id
    /// (2) account id
    /// (3) root metadata
    /// 
    /// These data are important as well, to maintain user's state
    /// </summary>
    public class UserLifeTimeContext
    {
        // account guid and user id of current Cyleno user
        public string AccountGuid { get; private set; }
        public string UserID { get; private set; }
        public string AvatarPath { get; private set; }
        /// <summary>
        /// Deprecated API
        /// </summary>
        [Obsolete("Use AccountGuid instead")]
        public Int64 AccountID { get; private set; }
        public SyncMetadata RootMetadata { get; private set; }


        /// <summary>
        /// The instance starts empty and is filled by the two Build overloads, each returning this
        /// for chaining.
        /// </summary>
        internal UserLifeTimeContext()
        {

        }

        /// <summary>
        /// Build user id and account id field
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accountId"></param>
        public UserLifeTimeContext Build(string userId, Int64 accountId, string accountGuid, string avatar)
        {
            UserID = userId;
            // AccountID is still set for callers of the obsolete property.
            AccountID = accountId;
            AccountGuid = accountGuid;
            AvatarPath = avatar;
            return this;
        }

        /// <summary>
        /// Build root metadata field
        /// </summary>
        /// <param name="metadata"></param>
        public UserLifeTimeContext Build(SyncMetadata metadata)
        {
            // The root metadata is replaced by reference; Build does not copy it.
            RootMetadata = metadata;
            return this;
        }
    }
}
