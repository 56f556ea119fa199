/*
 * Revision-state success response carrying one node description in Target.
 */
using CyleNo.Runtime.Internal.Services.Messages;

namespace CyleNo.Runtime.Internal.Services.Response
{
    public class GetTargetResponse : RevisionStateResponse, ISuccessResponse
    {
        public IFileOrDirFullFledgedDesc Target { get; set; }
    }
}
