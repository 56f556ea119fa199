using System.Collections.Generic;
using CyleNo.SDK.Interfaces.Models;

namespace CyleNo.SDK
{
    /// <summary>
    /// The groups of the signed-in user.
    /// </summary>
    public class GroupApi
    {
        private readonly OAuth _oauth;

        internal GroupApi(OAuth oauth)
        {
            _oauth = oauth;
        }

        /// <summary>
        /// Null on failure; an empty list when the user is in no group.
        /// </summary>
        public IEnumerable<GroupModel> ListGroups(out string error)
        {
            var result = Transport.Call<List<GroupModel>>("groups", _oauth.AccessToken, null);
            error = result.Ok ? null : result.GetError().Error;
            return result.GetData();
        }
    }
}
