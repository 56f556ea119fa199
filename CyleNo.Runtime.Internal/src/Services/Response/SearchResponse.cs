/*
 * Search result of full node descriptions with Total, plus a RevisionID, marked as
 * ISuccessResponse.
 */
using CyleNo.Runtime.Internal.Services.Messages;

namespace CyleNo.Runtime.Internal.Services.Response
{
    public class SearchResponse : GenericSearchResponse<IFileOrDirFullFledgedDesc>, ISuccessResponse
    {
        public long RevisionID { get; set; }
    }
}
