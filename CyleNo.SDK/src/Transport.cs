using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using CyleNo.Connector.Response;

namespace CyleNo.SDK
{
    /// <summary>
    /// The wire. Every call is POST {FILESYS_HOST_URL}/api/{command} with "Authorization: Bearer
    /// token" and the 002 request arguments as plain JSON. The server answers 200 with a JSON body
    /// in which 002 classes carry Json.NET type names ("$type"); a refused call answers an
    /// ErrorResponse. Any other status, or a body that cannot be read, is a transport failure.
    /// </summary>
    internal static class Transport
    {
        /// <summary>
        /// Type names are honoured only for the 002 classes.
        /// </summary>
        internal static readonly JsonSerializerSettings TypedSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new ConnectorTypesBinder()
        };

        internal static HttpWebResponse Send(string path, string contentType, string body, string token)
        {
            var request = (HttpWebRequest)WebRequest.Create(Environments.FILESYS_HOST_URL + "/" + path);
            request.Method = "POST";
            request.ContentType = contentType;
            request.CookieContainer = CookieSet.GetContainer();
            request.ServicePoint.Expect100Continue = false;
            if (token != null)
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;

            var bytes = Encoding.UTF8.GetBytes(body);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        /// <summary>
        /// The body as the 002 object its type name gives, or as a JToken when it has none.
        /// </summary>
        internal static object ReadAnswer(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject(reader.ReadToEnd(), TypedSettings);
            }
        }

        internal static ApiResult<T> Call<T>(string command, string token, object args)
        {
            try
            {
                using (var response = Send("api/" + command, "application/json",
                    args == null ? "{}" : JsonConvert.SerializeObject(args), token))
                {
                    var answer = ReadAnswer(response);
                    var error = answer as ErrorResponse;

                    if (response.StatusCode != HttpStatusCode.OK)
                        return Failure<T>(error != null ? error.Error : response.StatusDescription);
                    if (error != null)
                        return new ApiResult<T>(default(T), error, false);
                    if (answer is T)
                        return new ApiResult<T>((T)answer, null, false);
                    if (answer is JToken)
                        return new ApiResult<T>(((JToken)answer).ToObject<T>(), null, false);

                    return Failure<T>("Unexpected answer to " + command);
                }
            }
            catch (Exception e)
            {
                return Failure<T>(e.Message);
            }
        }

        internal static ApiResult<T> Failure<T>(string message)
        {
            return new ApiResult<T>(default(T), new ErrorResponse(0, message), true);
        }

        private class ConnectorTypesBinder : DefaultSerializationBinder
        {
            private static readonly string _connector = typeof(ErrorResponse).Assembly.GetName().Name;

            public override Type BindToType(string assemblyName, string typeName)
            {
                if (assemblyName != _connector)
                    throw new JsonSerializationException("Unexpected type in answer: " + typeName);

                return base.BindToType(assemblyName, typeName);
            }
        }
    }
}
