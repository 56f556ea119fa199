// Stand-in for the CyleNo cloud server, which cannot be had: it serves the calls the CyleNo.SDK
// and the client's uploads make, for one account, from its own store on this machine.
using System;
using System.Collections.Generic;
using System.Threading;

namespace CyleNoServer
{
    /// <summary>
    /// mono CyleNoServer.exe --email E --password P [--port 5080] [--data cyleno-server-data]
    ///     [--user-id 1] [--user-guid GUID] [--plan Free] [--capacity 2] [--group ID:NAME[:admin]]...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            var groups = new List<Group>();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--group")
                {
                    var group = args[i + 1].Split(':');
                    groups.Add(new Group
                    {
                        Id = int.Parse(group[0]), Name = group.Length > 1 ? group[1] : group[0], MemberCount = 1,
                        IsAdmin = group.Length > 2 && group[2] == "admin", Desc = string.Empty
                    });
                }
                else
                {
                    options[args[i].TrimStart('-')] = args[i + 1];
                }
            }
            if (!options.ContainsKey("email") || !options.ContainsKey("password"))
            {
                Console.Error.WriteLine("usage: CyleNoServer.exe --email E --password P [--port 5080] [--data FOLDER] " +
                                        "[--user-id N] [--user-guid GUID] [--plan NAME] [--capacity GB] [--group ID:NAME[:admin]]...");
                return 2;
            }

            string value;
            var server = new Server(options.TryGetValue("port", out value) ? int.Parse(value) : 5080,
                options.TryGetValue("data", out value) ? value : "cyleno-server-data", options["email"], options["password"]);
            var store = server.Store;
            if (options.TryGetValue("user-id", out value))
                store.UserId = long.Parse(value);
            if (options.TryGetValue("user-guid", out value))
                store.UserGuid = value;
            if (options.TryGetValue("plan", out value))
                store.Plan = value;
            if (options.TryGetValue("capacity", out value))
                store.CapacityInGig = int.Parse(value);
            groups.ForEach(x => x.AdminId = x.IsAdmin ? (int)store.UserId : 0);
            if (groups.Count > 0)
                store.SetGroups(groups);

            server.Start();
            Console.WriteLine("CyleNo server stand-in for " + store.Email + " on " + server.BaseUrl);

            var quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                quit.Set();
            };
            quit.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
