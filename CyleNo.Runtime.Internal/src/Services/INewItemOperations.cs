/*
 * Declares creating directories, files and media files under a parent ID, and cloning a node into
 * a directory; every call returns a GetTargetResponse.
 */
using CyleNo.Runtime.Internal.Services.Response;
using CyleNo.Runtime.Internal.FileSystemRep;

namespace CyleNo.Runtime.Internal.Services
{
    public interface INewItemOperations
    {
        GetTargetResponse CreateDirectory(string accountGUID, long parent, string name, string deviceId);

        GetTargetResponse CreateFile(string accountGUID, long parent, string name, long size, long storageReference, bool autoUnique);
 
        GetTargetResponse CloneFileOrDirectory(string accountGUID, long srcId, long toDirId);

        /// <summary>
        /// Takes an IMediaFileMeta where CreateFile takes the autoUnique flag, so media creation
        /// exposes no unique-name switch.
        /// </summary>
        GetTargetResponse CreateMediaFile(string accountGUID, long parent, string name, long size, long storageReference, IMediaFileMeta mediaMeta);
    }
}
