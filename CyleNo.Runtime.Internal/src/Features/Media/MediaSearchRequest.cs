using System;

namespace CyleNo.Runtime.Internal.Features.Media
{
    public class MediaSearchRequest 
    {
        /// <summary>
        /// Both dates are nullable, so either side of the range may be left open.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// search will go horizontally if the values of Longitude and Latitude are both below than Double.MaxValue
        /// Otherwise, it will go vertically.
        /// </summary>
        public double Longitude { get; set; }
        /// <summary>
        /// Degrees, as doubles like the coordinates in the media metadata.
        /// </summary>
        public double latitude { get; set; }
        //meter
        public int Diameter { get; set; }
        public bool IsDescending { get; set; }
        public long Offset { get; set; }
        public int Length { get; set; }
        public string Keyword { get; set; }
    }
}
