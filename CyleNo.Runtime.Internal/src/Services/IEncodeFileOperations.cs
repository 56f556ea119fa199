/*
 * Declares requesting and handling file encoding, both driven by an EncodeFileRequest.
 */
using CyleNo.Runtime.Internal.Services.Request;

namespace CyleNo.Runtime.Internal.Services
{
    public interface IEncodeFileOperations
    {
        void RequestEncodeFile(EncodeFileRequest request);

        void HandleEncodeFileRequest(EncodeFileRequest request);
    }
}
