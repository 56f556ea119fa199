/*
 * Revision-state success response carrying added and deleted node lists in Difference.
 */
using CyleNo.Runtime.Internal.Services.Messages;

namespace CyleNo.Runtime.Internal.Services.Response
{
    public class NodeDiffResponse : RevisionStateResponse, ISuccessResponse
    {
        public DiffBetweenRevisions Difference { get; set; }
    }
}
