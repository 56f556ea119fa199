/*
 * Carries a share link GUID, an access code, a permission byte and the requested action.
 */
using System;

namespace CyleNo.Runtime.Internal.Services.Request
{
    public class CreateOrUpdateShareLinkRequest
    {
        public string Guid { get; set; }
        public string AccessCode { get; set; }
        public ActionEnum Action { get; set; }
        public byte Permission { get; set; }


        /// <summary>
        /// Create is the first member and has value 0, so a request whose Action is never set asks
        /// for Create.
        /// </summary>
        public enum ActionEnum { Create, Update, Delete }
    }
}
