/*
 * Declares two RenameFileOrDirectory overloads: one takes a new name string, the other a long
 * target ID.
 */
using CyleNo.Runtime.Internal.Services.Response;

namespace CyleNo.Runtime.Internal.Services
{
    public interface IMoveOperations
    {
        GetTargetResponse RenameFileOrDirectory(string accountGUID, long id, string name);

        GetTargetResponse RenameFileOrDirectory(string accountGUID, long id, long toID);
    }
}
