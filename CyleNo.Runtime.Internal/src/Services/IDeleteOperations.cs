using CyleNo.Runtime.Internal.Services.Response;

namespace CyleNo.Runtime.Internal.Services
{
    public interface IDeleteOperations
    {
        GetTargetResponse MoveIntoUserTrashBin(string accountGUID, long fileOrDirId);

        GetTargetResponse RestoreFromUserTrashBin(string accountGUID, long fileOrDirId);

        /// <summary>
        /// Unlike the user trash bin calls, this returns nothing to the caller.
        /// </summary>
        void MoveIntoSystemTrashBin(string accountGUID, long fileOrDirId);

        /// <summary>
        /// Move the file into nowhere, without reserving any trace
        /// </summary>
        /// <param name="accountGUID"></param>
        /// <param name="fileOrDirId"></param>
        void MoveIntoNowhere(string accountGUID, long fileOrDirId);

        /// <summary>
        /// By default emptying is not permanent; pass true to remove permanently.
        /// </summary>
        void EmptyUserTrashBin(string accountGUID, bool isPerm = false);
    }
}
