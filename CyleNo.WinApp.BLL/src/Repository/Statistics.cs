using System;

namespace CyleNo.WinApp.BLL.Repository
{
    /// <summary>
    /// The progress of a verification run: the revision it started from, how far it got and when it
    /// started.
    /// </summary>
    public class Statistics
    {
        /// <summary>
        /// Picks the one value StatisticsTable.Update rewrites.
        /// </summary>
        public enum ElementEnum
        {
            VerificationProgress,
            VerificationStartRevision,
            VerificationStartedOn
        }

        public long VerificationStartRevision { get; set; }

        public int VerificationProgress { get; set; }

        public DateTime VerficationStartedOn { get; set; }
    }
}
