/*
 * Builds a password-grant form from the caller's credentials and this client's id and secret, and
 * posts it through Transport without a bearer token. Only an OK answer that carries access_token
 * stores that token in AccessToken, which the API holders read on each call. Every failure returns
 * false with a message instead of throwing.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;

namespace CyleNo.SDK
{
    /// <summary>
    /// Signs in with the OAuth 2 password grant (POST {FILESYS_HOST_URL}/api/token, form fields
    /// grant_type, username, password, client_id, client_secret) and keeps the access token that
    /// every other call sends as a Bearer token.
    /// </summary>
    public class OAuth
    {
        private readonly string _clientId;
        private readonly string _clientSecret;

        public OAuth(string clientId, string clientSecret)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        /// <summary>
        /// Null until a sign-in succeeds.
        /// </summary>
        public string AccessToken { get; private set; }

        public bool SignIn(string email, string password, out string error)
        {
            // Each value is percent-escaped so that an & or = in a password cannot split the form;
            // null values go out as empty strings.
            var form = "grant_type=password&username=" + Uri.EscapeDataString(email ?? string.Empty) +
                       "&password=" + Uri.EscapeDataString(password ?? string.Empty) +
                       "&client_id=" + Uri.EscapeDataString(_clientId ?? string.Empty) +
                       "&client_secret=" + Uri.EscapeDataString(_clientSecret ?? string.Empty);
            try
            {
                // Send hands back error-status responses as well, so the status is checked below.
                using (var response = Transport.Send("api/token", "application/x-www-form-urlencoded", form, null))
                {
                    var answer = Transport.ReadAnswer(response) as JObject;
                    if (response.StatusCode == HttpStatusCode.OK && answer != null && answer["access_token"] != null)
                    {
                        AccessToken = (string)answer["access_token"];
                        error = null;
                        return true;
                    }

                    error = answer != null && answer["error_description"] != null
                        ? (string)answer["error_description"]
                        : response.StatusDescription;
                    return false;
                }
            }
            catch (Exception e)
            {
                // Network and JSON failures end here, as does a type name in the answer that the
                // binder refuses; AccessToken keeps its previous value.
                error = e.Message;
                return false;
            }
        }
    }
}
