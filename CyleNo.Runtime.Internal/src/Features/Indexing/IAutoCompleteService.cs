using CyleNo.Runtime.Internal.Services.Response;

namespace CyleNo.Runtime.Internal.Features.Indexing
{
    /// <summary>
    /// All results returned are sorted in the following rule:
    /// If one matches the file extension, down-grade
    /// In one array, exact matching items ahead.
    /// For files, last modify time descending order. Then, alphabetic order
    /// For folders, alphabetic order.
    /// 
    /// The same results are shared between search instances in the following scenarios:
    /// 1. They have the same AccountGUID
    /// 2. All search nature are all deep
    /// 3. The time intervals between different instances less than the expiration time (say 5 seconds)
    /// and the results in cache is not dirty
    /// 
    /// There is no search history maintained at the AutoComplete Service
    /// </summary>
    public interface IAutoCompleteService
    {
        /// <summary>
        /// Quickly search the file system of the CAPP user
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns></returns>
        GenericSearchResponse<AutoCompleteCandidate> QuickSearchInEntireFileSys(string accountGUID, string pattern);


        /// <summary>
        /// Quickly search the file system of the CAPP user
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns></returns>
        GenericSearchResponse<AutoCompleteCandidate> QuickSearchInRoot(string accountGUID, string pattern);


        /// <summary>
        /// Quickly search the file system of the CAPP user
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns></returns>
        GenericSearchResponse<AutoCompleteCandidate> QuickSearchInTrash(string accountGUID, string pattern);


        /// <summary>
        /// Quickly search the file system of the CAPP user
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns></returns>
        GenericSearchResponse<AutoCompleteCandidate> QuickSearchInDir(string accountGUID, long dirId, string pattern);
    }
}
