/*
 * Settable implementation of IEncodingParameters with the top-security and free-service flags, a
 * file size boundary, and the nParam and kParam values.
 */
using CyleNo.Runtime.Interfaces.Requests;

namespace CyleNo.Runtime.Internal.Context
{
    public class EncodingParameters : IEncodingParameters
    {
        public bool IsTopSecurity { get; set; }
        public bool IsFreeService { get; set; }
        public int FileSizeBoundary { get; set; }
        public short nParam { get; set; }
        public short kParam { get; set; }
    }
}
