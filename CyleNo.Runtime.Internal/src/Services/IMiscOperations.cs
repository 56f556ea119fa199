/*
 * Declares looking up the successive node of a file or directory ID.
 */
using CyleNo.Runtime.Internal.Services.Messages;

namespace CyleNo.Runtime.Internal.Services
{
    public interface IMiscOperations
    {
        IFileOrDirFullFledgedDesc SearchForSuccessiveNode(string accountGUID, long fileOrDirId);
    }
}
