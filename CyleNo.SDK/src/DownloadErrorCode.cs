namespace CyleNo.SDK
{
    /// <summary>
    /// Outcome of a download. MayGoThrough and ApiFailure are worth a retry; OutdatedResource and
    /// ResourceNotFound are final.
    /// </summary>
    public enum DownloadErrorCode
    {
        Success = 0,
        MayGoThrough,
        ApiFailure,
        OutdatedResource,
        ResourceNotFound
    }
}
