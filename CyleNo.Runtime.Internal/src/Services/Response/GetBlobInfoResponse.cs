/*
 * Success response carrying a blob's reference string and encoding state as a tuple, with the
 * blob's size, file name and revision ID.
 */
using System;
using CyleNo.DataModeling.Internal.FileSystemDB;

namespace CyleNo.Runtime.Internal.Services.Response
{
    public class GetBlobInfoResponse : ISuccessResponse
    {
        public Tuple<string, EnodingStateEnum> BlobInfo { get; set; }
        public long BlobSize { get; set; }
        public string BlobFileName { get; set; }

        public long RevisionID { get; set; }
    }
}
