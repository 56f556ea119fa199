/*
 * Adds upload settings to a request context: security and free-service flags, a file-size
 * boundary, two tuning parameters and size limits.
 */
namespace CyleNo.Connector
{
    public interface IUploadRequestContext : IRequestContext
    {
        bool IsTopSecurity { get; }
        bool IsFreeService { get; }
        int FileSizeBoundary { get; }

        /// <summary>
        /// スマートシンクパラメータ
        /// </summary>
        short nParam { get; }
        short kParam { get; }

        long UploadedFileSizeLimit { get; }
        long VolumeSize { get; }
    }
}
