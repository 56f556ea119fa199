using System;
using CyleNo.Runtime.Internal.Services.Request;
using CyleNo.Runtime.Interfaces.Responses;

namespace CyleNo.Runtime.Internal.Services
{
    /// <summary>
    /// Marked obsolete only as a warning, so callers still compile.
    /// </summary>
    [Obsolete("Please be caution: This interafce is experimental and will be subject to change.")]
    public interface IReportUsage
    {
        /// <summary>
        /// The service API of getting actual physical storage usage
        /// </summary>
        IStorageUsage GetStorageUsage(string accountGUID, StorageUsageRequest request);

        /// <summary>
        /// Takes no account argument, so the count is not scoped per account.
        /// </summary>
        long GetNumberOfFrangments();
    }
}
