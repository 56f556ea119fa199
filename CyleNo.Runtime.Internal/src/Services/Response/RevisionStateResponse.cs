using CyleNo.Runtime.Internal.Services.Messages;

namespace CyleNo.Runtime.Internal.Services.Response
{
    /// <summary>
    /// Base for responses that report the revision state the result was read at.
    /// </summary>
    public class RevisionStateResponse 
    {
        /// <summary>
        /// Repsresent the latest revision ID of system
        /// </summary>
        public long RevisionID { get; set; }

        /// <summary>
        /// Represents the latest metrics of system
        /// </summary>
        public RevisionMetrics Metrics { get; set; }

        /// <summary>
        /// Represent the latest share link revision
        /// </summary>
        public long SharelinkRevisionID { get; set; }

        /// <summary>
        /// Represent the latest global group revision
        /// </summary>
        public long GlobalGroupRevisionID { get; set; }
    }
}
