/*
 * Uploads a file to the file host's /api/transfer endpoint as multipart/form-data POSTs, with a
 * Content-Range header on each request when the file is larger than 20971520 bytes (20 MiB). Start
 * blocks its caller while a worker task loops over transferChunck. Each pass begins an
 * asynchronous request and waits on a ManualResetEvent. GetRequestStreamCallback writes the form
 * fields, the file part header, up to one chunk of data and the closing delimiter, and advances
 * the shared fileCursor. GetResponseCallback then fills SuccessId or Error and sets the event. Any
 * failure clears isGoodState, which ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Specialized;
using System.Web.Script.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyleNo.Connector.Response;
using CyleNo.Connector.Translator;
using CyleNo.SDK;


namespace CyleNo.WinApp.BLL.Operations
{
    public class FileTransfer
    {
        private readonly string _fileTransferUrl = Environments.FILESYS_HOST_URL + "/api/transfer";

        /// <summary>
        /// Chunk size in bytes; it is a multiple of the 1024-byte read buffer, so full reads end
        /// exactly on a chunk boundary.
        /// </summary>
        private const int chunkSize = 20971520;

        /// <summary>
        /// Lets the worker thread in transferChunck wait until the asynchronous callbacks for the
        /// current chunk are done.
        /// </summary>
        private readonly ManualResetEvent transferCompletedEvent;
        private readonly OAuth _oauth;
        private readonly FileInfo _fileInfo;
        private readonly FileStream _fileStream;
        private readonly NameValueCollection _postParams;
        private readonly string fileUid;
        private readonly string boundary;
        private readonly bool enableChunk;
        private readonly byte[] boundaryBytes;
        private readonly byte[] closingBytes;
        private readonly byte[] contentPropBytes;
        private readonly System.Collections.Generic.List<byte> formDataBytes;
        /// <summary>
        /// Offset of the next byte to send. The request-stream callback advances it, and the Start
        /// loop compares it with the file length.
        /// </summary>
        private long fileCursor;
        /// <summary>
        /// Cleared by any failure, which stops the Start loop after the current chunk.
        /// </summary>
        private bool isGoodState;
        private long chunkTransferSize;

        
        public string SuccessId { get; private set; }
        public ErrorResponse Error { get; private set; }

        public FileTransfer( FileInfo info, FileStream fileStream,
            NameValueCollection postParams, OAuth oauth )
        {
            _fileInfo = info;
            _postParams = postParams;
            _fileStream = fileStream;
            _oauth = oauth;
            transferCompletedEvent = new ManualResetEvent(false);
            // Used as the upload's file name, so every chunk of one transfer carries the same
            // name.
            fileUid = Guid.NewGuid().ToString();
            enableChunk = _fileInfo.Length > chunkSize;
            // The boundary comes from the current tick count in hex, so it is fixed for all chunks
            // of this instance.
            boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
            // The CRLF, "--", boundary, CRLF sequence is written before the file part; the closing
            // delimiter, with "--" after the boundary, ends the body after the data.
            boundaryBytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            closingBytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            
            var contentPropFormat = string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", "uplTheFile", fileUid);
            contentPropBytes = System.Text.Encoding.UTF8.GetBytes(contentPropFormat);
            formDataBytes = new System.Collections.Generic.List<byte>();
            // Each form field is written as CRLF, "--", boundary and a Content-Disposition header,
            // then a blank line and the raw value. Values are not escaped.
            string data = "\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}";
            foreach (string key in _postParams.Keys)
            {
                string post = string.Format(data,
                    key, _postParams[key]);
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(post);
                formDataBytes.AddRange(bytes);
            }
        }

        private void transferChunck()
        {
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(_fileTransferUrl);
            webRequest.KeepAlive = false;
            // This setting is process-wide, so it changes the connection limit for every
            // HttpWebRequest in the application, not only this one.
            ServicePointManager.DefaultConnectionLimit = 1000;
            webRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            try
            {
           
                webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                webRequest.Method = "POST";
                webRequest.Headers["Authorization"] = "bearer " + _oauth.AccessToken;
                webRequest.Accept = "*/*";
                webRequest.SendChunked = true;
                webRequest.Timeout = 5000;
                webRequest.CookieContainer = new CookieContainer();
                webRequest.CookieContainer.Add(CookieSet.Get());
                
                // Example for a 50,000,000-byte file: the chunks are 20971520, 20971520 and then
                // 8056960 bytes. The last Content-Range is "bytes 41943040-49999999/50000000".
                chunkTransferSize = fileCursor + chunkSize > _fileInfo.Length ? _fileInfo.Length - fileCursor : chunkSize;

                if (enableChunk)
                {
                    // The end value is inclusive, as FileTransferV2 sends it.
                    var contentRange = string.Format("bytes {0}-{1}/{2}", fileCursor,
                       chunkTransferSize + fileCursor - 1, _fileInfo.Length);
                    webRequest.Headers["Content-Range"] = contentRange;
                }

                // The declared length counts the boundary, the closing delimiter, the form fields,
                // the file part's header and the file data.
                webRequest.ContentLength = boundaryBytes.Length + closingBytes.Length + formDataBytes.Count + contentPropBytes.Length + chunkTransferSize;
                
                
                // Resetting before the request starts keeps the Set from the previous chunk from
                // releasing WaitOne at once.
                transferCompletedEvent.Reset();
                webRequest.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), webRequest);
                // Blocks this worker thread until GetRequestStreamCallback fails or
                // GetResponseCallback finishes; both of them set the event.
                transferCompletedEvent.WaitOne();
            }
            catch (Exception e)
            {
                isGoodState = false;
                Error = new ErrorResponse((int) ErrorGroup.System, e.Message);
            }
            finally
            {
                if (webRequest != null)
                {
                    webRequest = null;
                    GC.Collect();
                }
                
            }
        }


        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                var webRequest = (HttpWebRequest)asynchronousResult.AsyncState;
                webRequest.KeepAlive = false;
                using (Stream requestStream = webRequest.EndGetRequestStream(asynchronousResult))
                {
                    // The body order must match the declared ContentLength: form fields, boundary,
                    // file part header, chunk data, closing delimiter.
                    requestStream.Write(formDataBytes.ToArray(), 0, formDataBytes.Count);
                    requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                    requestStream.Write(contentPropBytes,0,contentPropBytes.Length);
                    var buffer = new byte[1024];
                    int bytesRead = 0;
                    int tempTotal = 0;
                    // Stops when one chunk's worth has been written or the file stream returns no
                    // more data.
                    while (tempTotal < chunkTransferSize && (bytesRead = _fileStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        requestStream.Write(buffer, 0, bytesRead);
                        fileCursor += bytesRead;
                        tempTotal += bytesRead;
                        // Re-seeks to fileCursor so the stream position stays tied to the cursor
                        // that the next chunk starts from.
                        _fileStream.Seek(fileCursor, SeekOrigin.Begin);
                    }
                    requestStream.Write(closingBytes, 0, closingBytes.Length);
                    requestStream.Close();
                }
                // The response is requested only after the body is closed. From here
                // GetResponseCallback is responsible for setting the event.
                webRequest.BeginGetResponse(new AsyncCallback(GetResponseCallback), webRequest);
            }
            catch (Exception e)
            {
                isGoodState = false;
                Error = new ErrorResponse((int) ErrorGroup.System, e.Message);
                transferCompletedEvent.Set();
            }
        }

        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                var webRequest = (HttpWebRequest)asynchronousResult.AsyncState;
                using (var httpResponse = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult))
                {
                    // Stores the reply's cookies so the next request, which reads CookieSet, sends
                    // them back.
                    CookieSet.Set(httpResponse.Cookies);
                    using (Stream stream = httpResponse.GetResponseStream())
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            var json = reader.ReadToEnd();
                            if (json != null)
                            {
                                var errorResponseType = typeof (ErrorResponse);
                                // A reply counts as an error when its text contains the full type
                                // name of ErrorResponse. TypeNameHandling.None means that name is
                                // not used to pick the type being built.
                                if (json.Contains(errorResponseType.ToString()))
                                {
                                    var jss = new JavaScriptSerializer();
                                    var settings = new JsonSerializerSettings
                                    {
                                        TypeNameHandling = TypeNameHandling.None
                                    };
                                    Error = JsonConvert.DeserializeObject<ErrorResponse>(json, settings);
                                    isGoodState = false;
                                }
                                else
                                {
                                    JavaScriptSerializer s = new JavaScriptSerializer();
                                    dynamic file = s.Deserialize<dynamic>(json);
                                    // Takes the name of the first entry in the reply's "files"
                                    // array. Each chunk overwrites it, so after a chunked upload
                                    // the last reply wins.
                                    SuccessId = file["files"][0]["name"] as string;
                                }
                            }
                            else
                            {
                                Error = new ErrorResponse((int) ErrorGroup.System, "Json is null.");
                                isGoodState = false;
                            }

                            reader.Close();
                        }
                        stream.Close();
                    }
                    httpResponse.Close();
                }

            }
            catch (Exception e)
            {
                isGoodState = false;
                Error = new ErrorResponse((int) ErrorGroup.System, e.Message);
            }
            finally
            {
                // Always releases the waiting worker, whether the reply parsed, failed, or threw.
                transferCompletedEvent.Set();
            }
        }


        /// <summary>
        /// Resets the cursor, state and stream position on each call, so a transfer can be started
        /// again. For a 0-byte file the loop never runs and no request is sent.
        /// </summary>
        public void Start()
        {
            Task.Run(() =>
            {
                fileCursor = 0;
                isGoodState = true;
                _fileStream.Seek(0, SeekOrigin.Begin);
                while (fileCursor < _fileInfo.Length && isGoodState)
                {
                    transferChunck();
                }

            }).Wait();
        }
    }
}
