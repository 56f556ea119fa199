/*
 * Serves the local HTTP endpoint. Start opens an HttpListener on BaseUrl, and a background thread
 * passes each request to the thread pool, where Handle routes it to sign-in, the SignalR hub,
 * uploads, downloads or Dispatch, all backed by the one AccountStore. Each Changed event of the
 * store calls the hub's Notify, so subscribed clients hear of it. Start must run before Stop,
 * which closes the listener so that GetContext throws and the accept loop returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using CyleNo.Connector.Model;
using CyleNo.Connector.Request;
using CyleNo.Connector.Response;
using CyleNo.Connector.Translator;
using CyleNo.Exceptions.Data;
using CyleNo.Exceptions.Ops;

namespace CyleNoServer
{
    /// <summary>
    /// The HTTP side of the stand-in for the CyleNo cloud server, on 127.0.0.1 only. POST /api/token signs in (OAuth 2
    /// password grant); every other call needs "Authorization: Bearer token": POST /api/{command}
    /// with a 002 *Args JSON body, answered 200 with a 002 response carrying Json.NET type names,
    /// an ErrorResponse when refused; POST /api/file answers the bytes; POST /api/transfer takes a
    /// multipart upload. 401 is a missing or unknown token, 404 an unknown call, 500 a fault.
    /// </summary>
    public class Server
    {
        private static readonly JsonSerializerSettings _typed = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private HttpListener _listener;

        private readonly SignalRHub _hub;

        /// <summary>
        /// Port 0 picks a free port.
        /// </summary>
        public Server(int port, string dataFolder, string email, string password)
        {
            Port = port != 0 ? port : FreePort();
            Store = new AccountStore(dataFolder, email, password);
            _hub = new SignalRHub(Store.IsValidToken);
            Store.Changed += store => _hub.Notify();
        }

        public int Port { get; private set; }

        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        public AccountStore Store { get; private set; }

        public void Start()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "CyleNoServer" }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Listen()
        {
            var listener = _listener;
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.TrimEnd('/');
            try
            {
                if (path == "/api/token")
                {
                    SignIn(context);
                    return;
                }

                if (_hub.TryHandle(context))
                    return;

                var authorization = context.Request.Headers["Authorization"] ?? string.Empty;
                if (!authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ||
                    !Store.IsValidToken(authorization.Substring(7).Trim()))
                {
                    Write(context, 401, new ErrorResponse((int)ErrorGroup.Security, ErrorResponseFactory._errorMessages[(int)ErrorGroup.Security]));
                    return;
                }

                if (path == "/api/transfer")
                {
                    Write(context, 200, Transfer(context.Request));
                    return;
                }

                var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                if (path == "/api/file")
                {
                    Download(context, JsonConvert.DeserializeObject<FileArgs>(body));
                    return;
                }

                var answer = path.StartsWith("/api/") ? Dispatch(path.Substring(5), body) : null;
                if (answer == null)
                    Write(context, 404, new ErrorResponse((int)ErrorGroup.System, "Unknown call " + path));
                else
                    Write(context, 200, answer);
            }
            catch (Exception e) when (e is DataException || e is OperationException)
            {
                Write(context, 200, e.ToErrorResponse());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(path + ": " + e);
                Write(context, 500, e.ToErrorResponse());
            }
        }

        private object Dispatch(string command, string body)
        {
            switch (command)
            {
                case "init":
                    return new InfoResponse(Store.Root(), Store.StateOf());
                case "info":
                    return new InfoResponse(Store.Info(Read<OneTargetArgs>(body).target), Store.StateOf());
                case "ls":
                    return Store.List(Read<ListArgs>(body));
                case "mkfile":
                case "mkdir":
                    var make = Read<MkArgs>(body);
                    return Added(Store.Make(make.target, make.name, command == "mkdir"));
                case "encode":
                    var upload = Read<UploadArgs>(body);
                    return Added(Store.Make(upload.target, upload.fileName, false, upload.filePath ?? string.Empty));
                case "rename":
                    var rename = Read<MkArgs>(body);
                    return new InfoResponse(Store.Rename(rename.target, rename.name), Store.StateOf());
                case "rm":
                    var remove = Read<RmArgs>(body);
                    if (remove.targets == null || remove.targets.Length != 1)
                        throw new WrongInputArgument();
                    return new InfoResponse(Store.Remove(remove.targets[0]), Store.StateOf());
                case "edit":
                    var edit = Read<EditArgs>(body);
                    return new SingleUploadResponse(Store.Edit(edit.target, edit.size, edit.filePath ?? string.Empty)) { RevisionStateDesc = Store.StateOf() };
                case "changes":
                    return Store.Changes(Read<GetChangeArgs>(body));
                case "sharelink":
                    return Store.ShareLink(Read<ShareLinkArgs>(body));
                case "profile":
                    return Store.Profile();
                case "profile/extended":
                    return Store.ExtendedProfile();
                case "groups":
                    return Store.Groups;
                default:
                    return null;
            }
        }

        private static T Read<T>(string body) where T : class
        {
            var args = JsonConvert.DeserializeObject<T>(body);
            if (args == null)
                throw new WrongInputArgument();
            return args;
        }

        private AddItemResponse Added(ObjectModel item)
        {
            var response = new AddItemResponse { RevisionStateDesc = Store.StateOf() };
            response.Added.Add(item);
            return response;
        }

        /// <summary>
        /// OAuth 2 password grant: a form with grant_type, username, password, client_id and
        /// client_secret; answers access_token, or 400 with error and error_description.
        /// </summary>
        private void SignIn(HttpListenerContext context)
        {
            var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
            // client_id and client_secret are never read, so any client is let in, whereas an
            // OAuth 2 server must authenticate a client that was issued credentials.
            if (form["grant_type"] != "password")
            {
                Write(context, 400, new Dictionary<string, string> { { "error", "unsupported_grant_type" } });
                return;
            }

            var token = Store.SignIn(form["username"], form["password"]);
            if (token == null)
                Write(context, 400, new Dictionary<string, string>
                {
                    { "error", "invalid_grant" }, { "error_description", "The e-mail or the password is wrong." }
                });
            else
                Write(context, 200, new Dictionary<string, string> { { "access_token", token }, { "token_type", "bearer" } });
        }

        private void Download(HttpListenerContext context, FileArgs args)
        {
            if (args == null)
                throw new WrongInputArgument();

            var file = Store.ContentFile(args.target, args.blob);
            var response = context.Response;
            response.StatusCode = 200;
            response.ContentType = "application/octet-stream";
            using (var content = file == null ? (Stream)new MemoryStream() : File.OpenRead(file))
            {
                response.ContentLength64 = content.Length;
                content.CopyTo(response.OutputStream);
            }
            response.Close();
        }

        /// <summary>
        /// Fields objectContext (the account GUID) and target (the hash the upload is for), file
        /// part "uplTheFile"; a chunk has Content-Range "bytes start-end/total", end inclusive.
        /// Answers the upload's id as the name of the one file.
        /// </summary>
        private SingleUploadResponse Transfer(HttpListenerRequest request)
        {
            var boundary = Regex.Match(request.ContentType ?? string.Empty, "boundary=\"?([^\";]+)\"?");
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            if (!boundary.Success)
                throw new WrongInputArgument();

            var parts = Multipart.Parse(body, boundary.Groups[1].Value);
            Multipart.Part context, target, file;
            if (!parts.TryGetValue("objectContext", out context) || !parts.TryGetValue("target", out target) ||
                !parts.TryGetValue("uplTheFile", out file) || !string.Equals(context.Text, Store.UserGuid, StringComparison.OrdinalIgnoreCase))
                throw new WrongInputArgument();

            long start = 0, total = file.Data.Length;
            var range = request.Headers["Content-Range"];
            if (range != null)
            {
                var match = Regex.Match(range, @"^bytes (\d+)-(\d+)/(\d+)$");
                if (!match.Success || long.Parse(match.Groups[2].Value) - long.Parse(match.Groups[1].Value) + 1 != file.Data.Length)
                    throw new WrongInputArgument();
                start = long.Parse(match.Groups[1].Value);
                total = long.Parse(match.Groups[3].Value);
            }

            var transferId = Store.Upload(file.FileName, target.Text, file.Data, start, total);
            return new SingleUploadResponse(new FileModel { Name = transferId });
        }

        private static void Write(HttpListenerContext context, int status, object value)
        {
            var json = value is JSONResponse
                ? JsonConvert.SerializeObject(value, typeof(object), _typed)
                : JsonConvert.SerializeObject(value);
            var bytes = Encoding.UTF8.GetBytes(json);
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Answer not sent: " + e.Message);
            }
        }
    }
}
