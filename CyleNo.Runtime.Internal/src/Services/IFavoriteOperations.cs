/*
 * Declares adding a node to favorites, removing it, and clearing all favorites of an account.
 */
namespace CyleNo.Runtime.Internal.Services
{
    public interface IFavoriteOperations
    {
        void MoveIntoFavorites(string accountGUID, long fileOrDirId);

        void MoveOutOfFavorites(string accountGUID, long fileOrDirId);

        void EmptyFavorites(string accountGUID);
    }
}
