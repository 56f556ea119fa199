/*
 * Exposes the revision ID carried by a successful response.
 */
using CyleNo.Runtime.Internal.Services.Messages;

namespace CyleNo.Runtime.Internal.Services.Response
{
    public interface ISuccessResponse
    {
        long RevisionID { get; }
    }
}
