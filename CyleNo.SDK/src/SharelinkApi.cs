using CyleNo.Connector.Request;
using CyleNo.Connector.Response;

namespace CyleNo.SDK
{
    /// <summary>
    /// Share links of the user's items, one per item, with a permission and an optional password.
    /// Each call answers null on a transport failure; a refusal is a failure of the hash.
    /// </summary>
    public class SharelinkApi
    {
        private readonly OAuth _oauth;

        internal SharelinkApi(OAuth oauth)
        {
            _oauth = oauth;
        }

        public ShareLinkResponse CreateSharelink(string hash, byte permission, string password)
        {
            return Call(hash, ShareLinkArgs.ActionEnum.Create, permission, password);
        }

        public ShareLinkResponse RemoveSharelink(string hash)
        {
            return Call(hash, ShareLinkArgs.ActionEnum.Cancel, -1, null);
        }

        /// <summary>
        /// Keeps the password.
        /// </summary>
        public ShareLinkResponse UpdateSharelinkPermission(string hash, byte permission)
        {
            return Call(hash, ShareLinkArgs.ActionEnum.Update, permission, null);
        }

        /// <summary>
        /// Keeps the permission; an empty password removes it.
        /// </summary>
        public ShareLinkResponse UpdateSharelinkAccessCode(string hash, string password)
        {
            return Call(hash, ShareLinkArgs.ActionEnum.Update, -1, password ?? string.Empty);
        }

        public ShareLinkResponse UpdateSharelink(string hash, byte permission, string password)
        {
            return Call(hash, ShareLinkArgs.ActionEnum.Update, permission, password ?? string.Empty);
        }

        /// <summary>
        /// permission -1 and password null leave the link's values as they are.
        /// </summary>
        private ShareLinkResponse Call(string hash, ShareLinkArgs.ActionEnum action, int permission, string password)
        {
            var result = Transport.Call<ShareLinkResponse>("sharelink", _oauth.AccessToken, new ShareLinkArgs
            {
                targets = new[] { hash }, action = (short)action, permission = permission, accessCode = password
            });
            if (result.AnyExceptionOnAPICall)
                return null;
            if (result.HasLogicError)
            {
                var refused = new ShareLinkResponse();
                refused.SetError(hash, result.GetError());
                return refused;
            }
            return result.GetData();
        }
    }
}
