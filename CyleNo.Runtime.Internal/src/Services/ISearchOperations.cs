using System.Collections.Generic;
using CyleNo.Runtime.Internal.Services.Messages;
using CyleNo.Runtime.Interfaces.Requests;

namespace CyleNo.Runtime.Internal.Services
{
    /// <summary>
    /// Read-only queries over one account's drive, each scoped by an account GUID string. Every
    /// method returns one page of full descriptions and reports the overall match count through the
    /// out parameter, so a caller can page using the search criteria while knowing the total.
    /// </summary>
    public interface ISearchOperations
    {
        /// <summary>
        /// Search the entire drive.
        /// </summary>
        /// <param name="accountGUID">the account Guid.</param>
        /// <param name="criteria">search criteria.</param>
        /// <param name="total">total number of found results.</param>
        IEnumerable<IFileOrDirFullFledgedDesc> SearchEntireFileSystem(string accountGUID,
            ISearchRequest criteria, out int total);

        /// <summary>
        /// Get recently accessed files.
        /// </summary>
        /// <param name="accountGUID">the account guid.</param>
        /// <param name="criteria">search criteria.</param>
        /// <param name="total">total number of found results.</param>
        IEnumerable<IFileOrDirFullFledgedDesc> GetRecentlyAccessedFiles(string accountGUID,
            ISearchRequest criteria, out int total);

        /// <summary>
        /// Get content of trash bin.
        /// </summary>
        /// <param name="accountGUID">the account Guid.</param>
        /// <param name="criteria">search criteria.</param>
        /// <param name="total">total number of found results.</param>
        IEnumerable<IFileOrDirFullFledgedDesc> GetTrashBinContent(string accountGUID,
            ISearchRequest criteria, out int total);

        /// <summary>
        /// Search recursively in the specific directory.
        /// </summary>
        /// <param name="dirID">the directory id.</param>
        /// <param name="criteria">search criteria.</param>
        /// <param name="total">total number of found results.</param>
        IEnumerable<IFileOrDirFullFledgedDesc> SearchRecursivelyInDir(string accountGUID,
            long dirID, ISearchRequest criteria, out int total);

        /// <summary>
        /// Get favorites.
        /// </summary>
        /// <param name="criteria">search criteria.</param>
        /// <param name="total">total number of found results.</param>
        IEnumerable<IFileOrDirFullFledgedDesc> GetFavorites(string accountGUID,
            ISearchRequest criteria, out int total);

        /// <summary>
        /// Get the objects which are shared with others by the account.
        /// </summary>
        /// <param name="criteria">search criteria.</param>
        /// <param name="total">total number of found results.</param>
        IEnumerable<IFileOrDirFullFledgedDesc> GetMyShares(string accountGUID,
            ISearchRequest criteria, out int total);
    }
}
