/*
 * Holds per-customer settings: account and customer IDs, an upload size limit, a volume size and
 * one EncodingParameters object.
 */
namespace CyleNo.Runtime.Internal.Context
{
    public class CustomerSpecificParameters
    {
        public CustomerSpecificParameters()
        {
            // Created here so EncodingParameters is non-null right after construction, though the
            // public setter can still replace it.
            this.EncodingParameters = new EncodingParameters();
        }

        public long AccountId { get; set; }
        public int CustomerId {get;set;}
        public EncodingParameters EncodingParameters { get; set; }
        public long UploadedFileSizeLimit { get; set; }

        /// <summary>
        /// volume size (specified by CI developer) before encryption
        /// </summary>
        public long VolumeSize {get;set;}
    }
}
