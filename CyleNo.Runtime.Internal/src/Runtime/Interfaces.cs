namespace CyleNo.Runtime.Interfaces.Requests
{
    /// <summary>
    /// Encoder settings handed on with an EncodeFileRequest.
    /// </summary>
    public interface IEncodingParameters
    {
    }

    /// <summary>
    /// Paging and sorting criteria of a search.
    /// </summary>
    public interface ISearchRequest
    {
    }

    public enum SortByType
    {
    }
}

namespace CyleNo.Runtime.Interfaces.Responses
{
    /// <summary>
    /// Physical storage usage of one account.
    /// </summary>
    public interface IStorageUsage
    {
    }
}

namespace CyleNo.Runtime.Interfaces.Operations
{
    /// <summary>
    /// Outcome of a feature call, returned as an out parameter.
    /// </summary>
    public enum FeatureProcessingResult
    {
    }
}

namespace CyleNo.Runtime.Interfaces.Features.MediaLib
{
    public interface IUploadImageRequest
    {
    }

    public interface IUploadVideoRequest
    {
    }

    public interface IUploadAudioRequest
    {
    }
}
