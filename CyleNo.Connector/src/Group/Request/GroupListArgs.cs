using System;

namespace CyleNo.Connector.Group.Request
{
    /// <summary>
    /// Ls node command arguments
    /// </summary>
    public class GroupListArgs : CyleNo.Connector.Request.ListArgs
    {
        /// <summary>
        /// The group to list. The other listing options come from ListArgs.
        /// </summary>
        public Int32 GroupId { get; set; }
    }
}
