/*
 * Arguments naming an owner id, a share link guid and its access code.
 */
namespace CyleNo.Connector.Request
{
    public class ShareLinkAuthArgs
    {
        public string ownerID { get; set; }
        public string guid { get; set; }
        public string accessCode { get; set; }
    }
}
