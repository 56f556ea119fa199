/*
 * Declares cloning nodes from one account into a directory of another account, paged by offset and
 * length, with item-count and storage-size upper bounds and an out result.
 */
using System.Collections.Generic;
using CyleNo.Runtime.Internal.Services.Request;
using CyleNo.Runtime.Internal.Services.Response;
using CyleNo.Runtime.Interfaces.Operations;

namespace CyleNo.Runtime.Internal.Features.Isomorphism
{
    public interface IExportImportService
    {
        NodeDiffResponse InterUserClone(string srcAccountGUID, IEnumerable<long> srcTargets, string dstAccountGUID, long dstDirId, int offset, int length, int itemCountUpperbound, long storageSizeUpperbound, out FeatureProcessingResult result);
    }
}
