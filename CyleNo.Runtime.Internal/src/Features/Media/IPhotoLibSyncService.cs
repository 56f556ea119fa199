/*
 * Declares uploads of images, videos and audio, each with its own request type and each answered
 * with a GetTargetResponse.
 */
using CyleNo.Runtime.Internal.Services;
using CyleNo.Runtime.Internal.Services.Response;
using CyleNo.Runtime.Interfaces.Features.MediaLib;

namespace CyleNo.Runtime.Internal.Features.Media
{
    public interface IPhotoLibSyncService
    {
        GetTargetResponse UploadImage(IUploadImageRequest request);

        GetTargetResponse UploadVideo(IUploadVideoRequest request);

        GetTargetResponse UploadAudio(IUploadAudioRequest request);
    }
}
