/*
 * Declares storage reference updates for a file: a plain update, and an edit variant that also
 * passes size, nParam, kParam and a security flag.
 */
using CyleNo.Runtime.Internal.Services.Response;

namespace CyleNo.Runtime.Internal.Services
{
    public interface IEditOperations
    {
        void UpdateStorageReferenceId(string accountGUID, long fileId, string referenceId);

        GetTargetResponse UpdateStorageReferenceIdForEdit(string accountGUID, long fileId, string referenceId, long fileSize, short nParam, short kParam, bool isSecure);

    }
}
