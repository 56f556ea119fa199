namespace CyleNo.Runtime.Interfaces.Responses
{
    /// <summary>
    /// Details of one share link, keyed by target in ShareLinkResponse.
    /// </summary>
    public class ShareLinkInfo
    {
    }
}

namespace CyleNo.Runtime.Interfaces.Operations
{
    // Sub codes within each ErrorGroup; 0 is left for "no sub error".

    public enum SystemProcessingResult
    {
        UnknownError = 1,
    }

    public enum DataProcessingResult
    {
        ArgumentError = 1,
        FileNotFound = 2,
    }

    public enum SecurityProcessingResult
    {
    }

    public enum OperationProcessingResult
    {
        FileNameWasOccupied = 1,
        FileContentUnavailable = 2,
        ParentHasBeenDeleted = 3,
        TargetHasBeenDeleted = 4,
        OtherCause = 5,
    }
}
