using System;
using System.Collections.Generic;
using System.Linq;
using CyleNo.Runtime.Internal.Services;
using CyleNo.Runtime.Internal.FileSystemRep;
using CyleNo.Runtime.Internal.Services.Messages;

namespace CyleNo.Runtime.Internal.Features.Media
{
    public interface IAdvancedSearchOperations
    {
        /// <summary>
        /// Search videos according to specific criteria, only match entities from local sqlite copy
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        IEnumerable<Tuple<IFileOrDirFullFledgedDesc, IMediaFileMeta>> SearchForVideos(string accountGUID, MediaSearchRequest criteria, out int total);


        /// <summary>
        /// Search images according to specific criteria, only match entities from local sqlite copy
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        IEnumerable<Tuple<IFileOrDirFullFledgedDesc, IMediaFileMeta>> SearchForImages(string accountGUID, MediaSearchRequest criteria, out int total);


        /// <summary>
        /// Same contract as the video and image searches: returns one page and reports the full
        /// match count through total.
        /// </summary>
        IEnumerable<Tuple<IFileOrDirFullFledgedDesc, IMediaFileMeta>> SearchForAudios(string accountGUID, MediaSearchRequest criteria, out int total);
    }
}
