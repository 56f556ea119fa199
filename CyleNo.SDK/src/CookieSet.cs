using System;
using System.Net;

namespace CyleNo.SDK
{
    /// <summary>
    /// The one cookie jar shared by the SDK calls and the client's own uploads.
    /// </summary>
    public static class CookieSet
    {
        private static readonly object _sync = new object();
        private static CookieContainer _container = new CookieContainer();

        /// <summary>
        /// The cookies held for the server's address.
        /// </summary>
        public static CookieCollection Get()
        {
            lock (_sync)
            {
                return _container.GetCookies(new Uri(Environments.FILESYS_HOST_URL));
            }
        }

        /// <summary>
        /// Replaces the jar with the given cookies; an empty collection clears it.
        /// </summary>
        public static void Set(CookieCollection c)
        {
            var container = new CookieContainer();
            container.Add(c);
            SetContainer(container);
        }

        public static CookieContainer GetContainer()
        {
            lock (_sync)
            {
                return _container;
            }
        }

        public static void SetContainer(CookieContainer c)
        {
            lock (_sync)
            {
                _container = c;
            }
        }
    }
}
