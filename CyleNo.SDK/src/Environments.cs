using System.Configuration;

namespace CyleNo.SDK
{
    /// <summary>
    /// Where the CyleNo server is. Both values come from the appSettings of the running program's
    /// .config; a test may point them elsewhere before the first call.
    /// </summary>
    public static class Environments
    {
        public static string FILESYS_HOST_URL =
            (ConfigurationManager.AppSettings["FILESYS_HOST_URL"] ?? "http://127.0.0.1:5080").TrimEnd('/');

        /// <summary>
        /// The SignalR endpoint of the server's notification hub.
        /// </summary>
        public static string FILESYS_API_ENDPOINT =
            ConfigurationManager.AppSettings["FILESYS_API_ENDPOINT"] ?? FILESYS_HOST_URL + "/signalr";
    }
}
