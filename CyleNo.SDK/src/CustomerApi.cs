using System.Collections.Generic;

namespace CyleNo.SDK
{
    /// <summary>
    /// The signed-in user's profile.
    /// </summary>
    public class CustomerApi
    {
        private readonly OAuth _oauth;

        internal CustomerApi(OAuth oauth)
        {
            _oauth = oauth;
        }

        /// <summary>
        /// Keys email, userID, capacityInGig, usedInBytes, countOfFolders, countOfFiles; null on
        /// failure.
        /// </summary>
        public IDictionary<string, string> GetUserProfileWithStorageUsage(out string error)
        {
            return Profile("profile", out error);
        }

        /// <summary>
        /// Keys userGUID, avatarContent (base64, may be empty), plan; null on failure.
        /// </summary>
        public IDictionary<string, string> GetExtendedUserProfile(ref string error)
        {
            return Profile("profile/extended", out error);
        }

        private IDictionary<string, string> Profile(string command, out string error)
        {
            var result = Transport.Call<Dictionary<string, string>>(command, _oauth.AccessToken, null);
            error = result.Ok ? null : result.GetError().Error;
            return result.GetData();
        }
    }
}
