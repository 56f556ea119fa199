using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using CyleNo.Connector.Model;
using CyleNo.Connector.Request;
using CyleNo.Connector.Response;
using CyleNo.Connector.Translator;
using CyleNo.Runtime.Interfaces.Operations;
using CyleNo.SDK.Interfaces.Response;

namespace CyleNo.SDK
{
    /// <summary>
    /// The user's files on the server. Items are named by their hash.
    /// </summary>
    public class FileApi
    {
        private readonly OAuth _oauth;

        internal FileApi(OAuth oauth)
        {
            _oauth = oauth;
        }

        private ApiResult<T> Call<T>(string command, object args)
        {
            return Transport.Call<T>(command, _oauth.AccessToken, args);
        }

        /// <summary>
        /// The root folder "cyleno".
        /// </summary>
        public ApiResult<ObjectModel> Init()
        {
            return Call<InfoResponse>("init", new OneTargetArgs()).Select(r => r.Item);
        }

        /// <summary>
        /// Any item, a trashed one too (IsDeleted).
        /// </summary>
        public ApiResult<ObjectModel> Info(string hash)
        {
            return Call<InfoResponse>("info", new OneTargetArgs { target = hash }).Select(r => r.Item);
        }

        /// <summary>
        /// Moves the item (a folder with its subtree) to the trash; the data is the trashed item.
        /// </summary>
        public ApiResult<ObjectModel> Remove(string hash)
        {
            return Call<InfoResponse>("rm", new RmArgs { targets = new[] { hash } }).Select(r => r.Item);
        }

        public ApiResult<ObjectModel> Rename(string newName, string hash)
        {
            return Call<InfoResponse>("rename", new MkArgs { target = hash, name = newName }).Select(r => r.Item);
        }

        /// <summary>
        /// An empty file; its content comes later through Edit.
        /// </summary>
        public ApiResult<ObjectModel> MakeFile(string parentHash, string name)
        {
            return Call<AddItemResponse>("mkfile", new MkArgs { target = parentHash, name = name }).Select(r => r.Added[0]);
        }

        public ApiResult<ObjectModel> MakeDir(string parentHash, string name)
        {
            return Call<AddItemResponse>("mkdir", new MkArgs { target = parentHash, name = name }).Select(r => r.Added[0]);
        }

        /// <summary>
        /// A new file with the content of an upload.
        /// </summary>
        public ApiResult<ObjectModel> Encode(string name, string transferId, string parentHash)
        {
            return Call<AddItemResponse>("encode", new UploadArgs { target = parentHash, fileName = name, filePath = transferId })
                .Select(r => r.Added[0]);
        }

        /// <summary>
        /// Gives the file the content of an upload ("0" for empty content); the new ContentId is on
        /// the answer.
        /// </summary>
        public ApiResult<FileModel> Edit(long size, string transferId, string hash)
        {
            return Call<SingleUploadResponse>("edit", new EditArgs { target = hash, size = size, filePath = transferId })
                .Select(r => r.Files[0]);
        }

        /// <summary>
        /// One page of the folder's live children. result: the page to ask for next (page + 1
        /// while more follow), the children on this page (0 when none, -1 on failure), the
        /// revision, and whether this is the last page. The sort keys are not sent: pages are
        /// cut by offset.
        /// </summary>
        public ApiResult<IEnumerable<ObjectModel>> ListFiles(string hash, int orderBy, int desc, int page, int pageSize,
            string prevSortKey, string currSortKey, out Tuple<int, int, long, bool> result)
        {
            var response = Call<ListResponse>("ls", new ListArgs
            {
                target = hash, orderBy = orderBy, desc = desc, offset = page * pageSize, length = pageSize
            });
            if (!response.Ok)
            {
                result = Tuple.Create(page, -1, 0L, false);
                return response.Select(r => r.SubItems);
            }

            var answer = response.GetData();
            var count = answer.SubItems.Count();
            result = Tuple.Create(answer.Last ? page : page + 1, count, answer.RevisionStateDesc.RevisionID, answer.Last);
            return response.Select(r => r.SubItems);
        }

        /// <summary>
        /// The folder's live children whose name contains keyword; a non-empty filter keeps only
        /// children of that mime.
        /// </summary>
        public ApiResult<IEnumerable<ObjectModel>> SearchChildren(string hash, int orderBy, int desc, int offset, int length,
            string keyword, string filter)
        {
            return Call<ListResponse>("ls", new ListArgs
            {
                target = hash, orderBy = orderBy, desc = desc, offset = offset, length = length, keyword = keyword, filter = filter
            }).Select(r => r.SubItems);
        }

        /// <summary>
        /// The changes under the root after fromRevision, and the share links changed after
        /// sharelinkFromRevision.
        /// </summary>
        public IGetChangeResponse<ObjectModel> Sync(string rootHash, long fromRevision, long sharelinkFromRevision)
        {
            return new ChangeSet(Call<ChangeItemsResponse>("changes", new GetChangeArgs
            {
                target = rootHash, startRevision = fromRevision, startSharelinkRevision = sharelinkFromRevision
            }));
        }

        /// <summary>
        /// The content contentId of the file hash, or null with error and message set.
        /// </summary>
        public Stream Download(string hash, string contentId, ref DownloadErrorCode error, ref string message)
        {
            HttpWebResponse response = null;
            try
            {
                response = Transport.Send("api/file", "application/json",
                    Newtonsoft.Json.JsonConvert.SerializeObject(new FileArgs { target = hash, blob = contentId, download = 1 }),
                    _oauth.AccessToken);

                if (response.StatusCode == HttpStatusCode.OK && response.ContentType.StartsWith("application/octet-stream"))
                {
                    error = DownloadErrorCode.Success;
                    return response.GetResponseStream();
                }

                var refusal = Transport.ReadAnswer(response) as ErrorResponse;
                response.Close();
                error = response.StatusCode != HttpStatusCode.OK || refusal == null
                    ? DownloadErrorCode.ApiFailure
                    : DownloadErrorOf(refusal);
                message = refusal != null ? refusal.Error : response.StatusDescription;
                return null;
            }
            catch (Exception e)
            {
                if (response != null)
                    response.Close();
                error = DownloadErrorCode.ApiFailure;
                message = e.Message;
                return null;
            }
        }

        private static DownloadErrorCode DownloadErrorOf(ErrorResponse refusal)
        {
            if (refusal.ErrorCode == (int)ErrorGroup.Data)
                return DownloadErrorCode.ResourceNotFound;
            if (refusal.ErrorCode == (int)ErrorGroup.Operation &&
                refusal.SubErrorCode == (int)OperationProcessingResult.TargetHasBeenDeleted)
                return DownloadErrorCode.ResourceNotFound;
            if (refusal.ErrorCode == (int)ErrorGroup.Operation &&
                refusal.SubErrorCode == (int)OperationProcessingResult.FileContentUnavailable)
                return DownloadErrorCode.OutdatedResource;
            return DownloadErrorCode.MayGoThrough;
        }

        /// <summary>
        /// The answer to Sync. Updated share links are the reported items whose link changed.
        /// </summary>
        private class ChangeSet : IGetChangeResponse<ObjectModel>
        {
            private readonly ChangeItemsResponse _changes;
            private readonly IHasRevisionState _state;

            public ChangeSet(ApiResult<ChangeItemsResponse> result)
            {
                AnyExceptionOnAPICall = result.AnyExceptionOnAPICall;
                HasLogicError = result.HasLogicError;
                _changes = result.Ok ? result.GetData() : new ChangeItemsResponse();
                _state = _changes.RevisionStateDesc;
            }

            public bool AnyExceptionOnAPICall { get; private set; }
            public bool HasLogicError { get; private set; }

            public IEnumerable<ObjectModel> GetAdded()
            {
                return _changes.Added;
            }

            public IEnumerable<ObjectModel> GetDeleted()
            {
                return _changes.Deleted;
            }

            public IEnumerable<ObjectModel> GetUpdatedSharelink()
            {
                var hashes = new HashSet<string>(_changes.SharelinkChangeSet.Select(x => x.Hash));
                return _changes.Added.Concat(_changes.Deleted).Where(x => hashes.Contains(x.Hash))
                    .GroupBy(x => x.Hash).Select(x => x.First());
            }

            public long RevisionID { get { return _state.RevisionID; } }
            public long SharelinkRevisionID { get { return _state.SharelinkRevisionID; } }
            public long GlobalGroupRevisionID { get { return _state.GlobalGroupRevisionID; } }
            public int FileCount { get { return _state.FileCount; } }
            public int FolderCount { get { return _state.FolderCount; } }
            public long SnapshotUsage { get { return _state.SnapshotUsage; } }
        }
    }
}
