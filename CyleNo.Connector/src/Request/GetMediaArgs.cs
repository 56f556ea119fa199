using System;

namespace CyleNo.Connector.Request
{
    /// <summary>
    /// Request arguments for a media search under one target by keyword, date range, location and
    /// diameter. Paging uses Offset and Length, and IsDescending sets the order. The dates are
    /// nullable, so either end may be omitted.
    /// </summary>
    public class GetMediaArgs : OneTargetArgs
    {
        public int Diameter { get; set; }
        public DateTime? EndDate { get; set; }
        public bool IsDescending { get; set; }
        public string Keyword { get; set; }
        public long Latitude { get; set; }
        public int Length { get; set; }
        public long Longitude { get; set; }
        public int Offset { get; set; }
        public DateTime? StartDate { get; set; }
    }
}
