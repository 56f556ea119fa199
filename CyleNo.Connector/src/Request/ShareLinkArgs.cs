/*
 * Request arguments for creating, updating or cancelling share links on several targets, carrying
 * an access code, a permission and a version. The short action selects the operation through
 * ActionEnum, and cancel, accessLevel and applyToAll are marked Obsolete.
 */
using System;

namespace CyleNo.Connector.Request
{
    public class ShareLinkArgs : MultiTargetArgs
    {
        [Obsolete("To be removed, use action instead ...")]
        public int? cancel { get; set; }
        public short action { get; set; }

        /// <summary>
        /// Create, Update and Cancel lie between Min (0) and Max (4).
        /// </summary>
        public enum ActionEnum
        {
            Min,
            Create,
            Update,
            Cancel,
            Max
        }

        /// <summary>
        /// A plain cast with no range check: action 1 gives Create and 3 gives Cancel, while a
        /// value such as 7 yields an unnamed ActionEnum value.
        /// </summary>
        public ActionEnum actionEnum { get { return (ActionEnum)action; } }

        [Obsolete("accessLevel is not necessary; it is about to be removed in the future")]
        public int? accessLevel { get; set; }
        public string accessCode { get; set; }
        public int permission { get; set; }
        [Obsolete("Not needed?")]
        public int? applyToAll { get; set; }
        public string version { get; set; }
    }
}
