/*
 * Uploads a file to the file host's /api/transfer endpoint with HttpClient and async/await,
 * posting up to 20971520 bytes per request. Each TransferChunk reads one chunk into memory and
 * posts it in a multipart body. The body holds the post parameters and a file part named
 * uplTheFile, whose file name is a GUID. The reply is then parsed into SuccessId or Error. Start
 * blocks its caller while a do-while loop sends chunks until the cursor reaches the file length or
 * a failure clears isGoodState. Cookies come from CookieSet before each request and are stored
 * back after a successful status.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using CyleNo.Connector.Response;
using CyleNo.Connector.Translator;
using CyleNo.SDK;

namespace CyleNo.WinApp.BLL.Operations
{
    public class FileTransferV2
    {
        private string _fileTransferUrl = Environments.FILESYS_HOST_URL + "/api/transfer";
        
        private const int chunkSize = 20971520;

       
        private readonly OAuth _oauth;
        private readonly FileInfo _fileInfo;
        private readonly FileStream _fileStream;
        private readonly NameValueCollection _postParams;
        private readonly string fileUid;
        private readonly string boundary;
        private readonly bool enableChunk;
        private long fileCursor;
        private bool isGoodState;
        /// <summary>
        /// An int is enough because it is never larger than chunkSize.
        /// </summary>
        private int chunkTransferSize;

        
        public string SuccessId { get; private set; }
        public ErrorResponse Error { get; private set; }

        public FileTransferV2(FileInfo info, FileStream fileStream,
            NameValueCollection postParams,OAuth oauth)
        {
            _fileInfo = info;
            _fileTransferUrl = Environments.FILESYS_HOST_URL + "/api/transfer";
            _postParams = postParams;
            _fileStream = fileStream;
            _oauth = oauth;
            fileUid = Guid.NewGuid().ToString();
            // A file of exactly 20971520 bytes or less goes in one request without Content-Range;
            // a 0-byte file goes as one empty part.
            enableChunk = _fileInfo.Length > chunkSize;
            boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
        }

        private async Task TransferChunk()
        {
            try
            {
                // A new handler and client are made for each chunk. The cookie jar is loaded from
                // CookieSet every time, so cookies carry from one chunk to the next only through
                // CookieSet.
                using (var handler = new HttpClientHandler { CookieContainer = CookieSet.GetContainer() })
                using (var client = new HttpClient(handler))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                        "Bearer", _oauth.AccessToken);
                    // Example for a 30,000,000-byte file: the first chunk is 20971520 bytes with
                    // range "bytes 0-20971519/30000000", and the second is 9028480 bytes with
                    // range "bytes 20971520-29999999/30000000".
                    chunkTransferSize = fileCursor + chunkSize > _fileInfo.Length
                        ? (int) (_fileInfo.Length - fileCursor)
                        : chunkSize;
                    var contentRange = string.Empty;
                    if (enableChunk)
                    {
                        contentRange = string.Format("bytes {0}-{1}/{2}", fileCursor, chunkTransferSize + fileCursor - 1,
                            _fileInfo.Length);
                    }
                    var data = new byte[chunkTransferSize];
                    _fileStream.Seek(fileCursor, SeekOrigin.Begin);
                    var actReadSize = _fileStream.Read(data, 0, chunkTransferSize);
                    // Advances by the bytes actually read, so the next chunk starts where this
                    // read stopped.
                    fileCursor += actReadSize;
                    using (var formData = new MultipartFormDataContent(boundary))
                    {
                        // Content-Range is set on the multipart content's own headers, not on the
                        // client's default headers.
                        if (enableChunk)
                            formData.Headers.Add("Content-Range", contentRange);
                        foreach (var key in _postParams.Keys)
                        {
                            // Keys yields objects, so each key is turned into a string both to
                            // look up the value and to name the form field.
                            formData.Add(new StringContent(_postParams[key.ToString()]), key.ToString());
                        }
                        var fileContent = new ByteArrayContent(data);
                        formData.Add(fileContent, "uplTheFile", fileUid);
                        var returnValue = await client.PostAsync(_fileTransferUrl, formData);
                        //handle response
                        if (!returnValue.IsSuccessStatusCode)
                        {
                            Error = new ErrorResponse((int) ErrorGroup.System, "chunkTransfer error");
                            isGoodState = false;
                            return;
                        }
                        CookieSet.SetContainer(handler.CookieContainer);
                        using (var stream = await returnValue.Content.ReadAsStreamAsync())
                        {
                            if (stream == null)
                            {
                                isGoodState = false;
                                // Exceptions thrown here are caught below and replaced by the
                                // generic "chunkTransfer error".
                                throw new NullReferenceException();
                            }
                            using (var reader = new StreamReader(stream))
                            {
                                var json = reader.ReadToEnd();
                                if (json == null)
                                {
                                    isGoodState = false;
                                    throw new NullReferenceException();
                                }

                                // The error check matches FileTransfer: a reply naming the full
                                // ErrorResponse type is parsed as an error and stops the loop.
                                if (json.Contains(typeof (ErrorResponse).ToString()))
                                {
                                    var jss = new JavaScriptSerializer();
                                    var settings = new JsonSerializerSettings
                                    {
                                        TypeNameHandling = TypeNameHandling.None
                                    };
                                    Error = JsonConvert.DeserializeObject<ErrorResponse>(json, settings);
                                    isGoodState = false;
                                    return;
                                }
                                var s = new JavaScriptSerializer();
                                dynamic file = s.Deserialize<dynamic>(json);
                                // Each successful chunk overwrites SuccessId, so the final chunk's
                                // reply decides it.
                                SuccessId = file["files"][0]["name"] as string;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Error = new ErrorResponse((int) ErrorGroup.System, "chunkTransfer error");
                isGoodState = false;
            }
        }


        public void Start()
        {
            Task.Run(async () =>
            {
                fileCursor = 0;
                isGoodState = true;
                _fileStream.Seek(0, SeekOrigin.Begin);
                // The do-while sends at least one request, even when the file is empty.
                do
                {
                    await TransferChunk();
                } while (fileCursor < _fileInfo.Length && isGoodState);
            }).Wait();
        }
       
    }
}
