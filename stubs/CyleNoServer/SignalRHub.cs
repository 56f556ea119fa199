/*
 * Keeps one Connection per negotiated connection token in a concurrent map. Connect or reconnect
 * attaches an open event-stream response to it, send changes its channel set, and Notify and the
 * keep-alive timer write frames to it through Push, all under a lock on that Connection. A failed
 * write drops the stream and stamps LostAt, and the timer removes a connection left without a
 * stream for more than fifteen seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyleNoServer
{
    /// <summary>
    /// Part of the stand-in for the CyleNo cloud server: the SignalR 2 hub "NotificationHub" that tells
    /// the client its store changed. It speaks just what the .NET client (Microsoft.AspNet.SignalR.Client)
    /// calls: negotiate (no WebSockets), the serverSentEvents transport (connect, reconnect), start,
    /// send (the hub methods Subscribe and Unsubscribe) and abort; the server pushes "notify".
    /// TryHandle answers every request under /signalr; an event stream stays open after it returns,
    /// so the caller must not touch the context then.
    /// </summary>
    public class SignalRHub
    {
        private const string PathPrefix = "/signalr";
        private const string HubName = "NotificationHub";
        /// <summary>
        /// A 5-second keep-alive and a 15-second disconnect timeout are shorter than SignalR's
        /// defaults of 10 and 30 seconds; negotiate reports them, so the client's own timers follow
        /// these values.
        /// </summary>
        private const int KeepAliveSeconds = 5;
        private const int DisconnectTimeoutSeconds = 15;

        private readonly Func<string, bool> _isValidToken;
        private readonly ConcurrentDictionary<string, Connection> _connections = new ConcurrentDictionary<string, Connection>();
        private readonly Timer _keepAliveTimer;
        private long _lastMessageId;

        private class Connection
        {
            public readonly string Id = Guid.NewGuid().ToString();
            public readonly HashSet<string> Channels = new HashSet<string>();
            public HttpListenerResponse Stream;
            public DateTime LostAt = DateTime.UtcNow;
        }

        public SignalRHub(Func<string, bool> isValidToken)
        {
            _isValidToken = isValidToken;
            _keepAliveTimer = new Timer(_ => KeepAlive(), null, KeepAliveSeconds * 1000, KeepAliveSeconds * 1000);
        }

        public bool TryHandle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (!path.Equals(PathPrefix, StringComparison.OrdinalIgnoreCase)
                && !path.StartsWith(PathPrefix + "/", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            try
            {
                Handle(context, path.Substring(PathPrefix.Length).Trim('/').ToLowerInvariant());
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("SignalR " + path + ": " + ex.Message);
                Close(context.Response, 500, null);
            }
            return true;
        }

        /// <summary>Pushes "notify"(channel, stamp) to every connection that subscribed to a channel.</summary>
        public void Notify()
        {
            string stamp = DateTime.UtcNow.Ticks.ToString();
            foreach (Connection connection in _connections.Values)
            {
                var calls = new JArray();
                lock (connection)
                {
                    foreach (string channel in connection.Channels)
                    {
                        calls.Add(new JObject { ["H"] = HubName, ["M"] = "notify", ["A"] = new JArray(channel, stamp) });
                    }
                }
                if (calls.Count > 0)
                {
                    Push(connection, NewMessage(calls, false));
                }
            }
        }

        private void Handle(HttpListenerContext context, string action)
        {
            HttpListenerRequest request = context.Request;
            string auth = request.Headers["Authorization"];
            string token = auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? auth.Substring(7).Trim() : request.QueryString["access_token"];
            if (string.IsNullOrEmpty(token) || !_isValidToken(token))
            {
                Close(context.Response, 401, null);
                return;
            }
            if (action == "negotiate")
            {
                var connection = new Connection();
                string connectionToken = Guid.NewGuid().ToString("N");
                _connections[connectionToken] = connection;
                Close(context.Response, 200, new JObject
                {
                    ["Url"] = PathPrefix,
                    ["ConnectionToken"] = connectionToken,
                    ["ConnectionId"] = connection.Id,
                    ["KeepAliveTimeout"] = 2.0 * KeepAliveSeconds,
                    ["DisconnectTimeout"] = (double)DisconnectTimeoutSeconds,
                    ["ConnectionTimeout"] = 110.0,
                    ["TryWebSockets"] = false,
                    ["ProtocolVersion"] = "1.5",
                    ["TransportConnectTimeout"] = 5.0,
                    ["LongPollDelay"] = 0.0
                });
                return;
            }

            string tokenKey = request.QueryString["connectionToken"] ?? "";
            Connection known;
            if (!_connections.TryGetValue(tokenKey, out known))
            {
                Close(context.Response, 400, null);
                return;
            }
            switch (action)
            {
                case "connect":
                case "reconnect":
                    if (request.QueryString["transport"] != "serverSentEvents")
                    {
                        Close(context.Response, 400, null);
                        return;
                    }
                    OpenStream(known, context.Response, action == "connect");
                    break;
                case "start":
                    Close(context.Response, 200, new JObject { ["Response"] = "started" });
                    break;
                case "send":
                    string body;
                    using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                    {
                        body = reader.ReadToEnd();
                    }
                    Close(context.Response, 200, Invoke(known, JObject.Parse(FormValue(body, "data"))));
                    break;
                case "abort":
                    Connection aborted;
                    if (_connections.TryRemove(tokenKey, out aborted))
                    {
                        lock (aborted)
                        {
                            Close(aborted.Stream, 200, null);
                            aborted.Stream = null;
                        }
                    }
                    Close(context.Response, 200, null);
                    break;
                default:
                    Close(context.Response, 404, null);
                    break;
            }
        }

        private JObject Invoke(Connection connection, JObject invocation)
        {
            var result = new JObject { ["I"] = invocation["I"] };
            string method = (string)invocation["M"];
            var args = invocation["A"] as JArray;
            bool subscribe = "Subscribe".Equals(method, StringComparison.OrdinalIgnoreCase);
            if (!HubName.Equals((string)invocation["H"], StringComparison.OrdinalIgnoreCase)
                || !(subscribe || "Unsubscribe".Equals(method, StringComparison.OrdinalIgnoreCase))
                || args == null || args.Count != 1)
            {
                result["E"] = "'" + method + "' method could not be resolved.";
                return result;
            }
            lock (connection)
            {
                if (subscribe)
                {
                    connection.Channels.Add((string)args[0]);
                }
                else
                {
                    connection.Channels.Remove((string)args[0]);
                }
            }
            return result;
        }

        private void OpenStream(Connection connection, HttpListenerResponse response, bool initialize)
        {
            response.ContentType = "text/event-stream";
            response.SendChunked = true;
            response.Headers["Cache-Control"] = "no-cache";
            lock (connection)
            {
                Close(connection.Stream, 200, null);
                connection.Stream = response;
            }
            Push(connection, "initialized");
            if (initialize)
            {
                Push(connection, NewMessage(new JArray(), true));
            }
        }

        private string NewMessage(JArray calls, bool initialized)
        {
            var message = new JObject { ["C"] = Interlocked.Increment(ref _lastMessageId).ToString(), ["M"] = calls };
            if (initialized)
            {
                message["S"] = 1;
            }
            return message.ToString(Formatting.None);
        }

        private void KeepAlive()
        {
            foreach (KeyValuePair<string, Connection> pair in _connections)
            {
                Push(pair.Value, "{}");
                Connection gone;
                if (pair.Value.Stream == null && DateTime.UtcNow - pair.Value.LostAt > TimeSpan.FromSeconds(DisconnectTimeoutSeconds))
                {
                    _connections.TryRemove(pair.Key, out gone);
                }
            }
        }

        private static void Push(Connection connection, string data)
        {
            byte[] frame = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
            lock (connection)
            {
                // A message pushed while no stream is attached is dropped and not resent on
                // reconnect, unlike SignalR, which keeps recent messages and replays those after
                // the client's last message id.
                if (connection.Stream == null)
                {
                    return;
                }
                try
                {
                    connection.Stream.OutputStream.Write(frame, 0, frame.Length);
                    connection.Stream.OutputStream.Flush();
                }
                catch (Exception)
                {
                    Close(connection.Stream, 200, null);
                    connection.Stream = null;
                    connection.LostAt = DateTime.UtcNow;
                }
            }
        }

        private static string FormValue(string form, string name)
        {
            foreach (string pair in form.Split('&'))
            {
                if (pair.StartsWith(name + "=", StringComparison.Ordinal))
                {
                    return WebUtility.UrlDecode(pair.Substring(name.Length + 1));
                }
            }
            return null;
        }

        private static void Close(HttpListenerResponse response, int status, JObject json)
        {
            if (response == null)
            {
                return;
            }
            try
            {
                if (json != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
                    response.StatusCode = status;
                    response.ContentType = "application/json; charset=UTF-8";
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
                else if (!response.SendChunked)
                {
                    response.StatusCode = status;
                }
                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }
    }
}
