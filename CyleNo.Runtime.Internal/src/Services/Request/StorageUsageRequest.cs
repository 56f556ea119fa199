namespace CyleNo.Runtime.Internal.Services.Request
{
    /// <summary>
    /// A plain field rather than a property, defaulting to false.
    /// </summary>
    public class StorageUsageRequest
    {
        /// <summary>
        /// This field will force back end to skip mime classification, and speed up the operation
        /// </summary>
        public bool SkipMimeClassification;
    }
}
