/*
 * Adds a Root description to the revision state fields.
 */
using CyleNo.Runtime.Internal.Services.Messages;

namespace CyleNo.Runtime.Internal.Services.Response
{
    public class GetRootResponse : RevisionStateResponse, ISuccessResponse
    {
        public IFileOrDirFullFledgedDesc Root { get; set; }
    }
}
