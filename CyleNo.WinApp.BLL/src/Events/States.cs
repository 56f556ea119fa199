/*
 * Application states carried as AppState values. Each Equals checks the type only, so
 * StorageFull(true) equals StorageFull(false) and Syncing(3) equals Syncing(5). Any code that
 * drops an event equal to the previous one will therefore drop a state whose only change is in its
 * numbers.
 */
namespace CyleNo.WinApp.BLL.Events
{
    public class StorageFull : AppState
    {
        public StorageFull(bool full) // To make the simpled pattern matching work
        {
            this.Full = full;
        }

        public override bool Equals(AppState other)
        {
            return other is StorageFull;
        }

        public override string ToString()
        {
            // Gives "StorageFull:True" or "StorageFull:False".
            return "StorageFull:" + this.Full.ToString();
        }

        #region Properties

        public bool Full { get; private set; }

        #endregion
    }

    public class Syncing : AppState
    {
        public int Remaining { get; private set; }
        public int RemainingDownload { get; private set; }
        public int RemainingUpload { get; private set; }
        /// <summary>
        /// Sets only Remaining; RemainingDownload and RemainingUpload stay 0.
        /// </summary>
        public Syncing(int remaining) // To make the simpled pattern matching work
        {
            this.Remaining = remaining;
        }
        /// <summary>
        /// Sets only the split counts; Remaining stays 0.
        /// </summary>
        public Syncing(int remainingDownload, int remainingUpload)
        {
            this.RemainingDownload = remainingDownload;
            this.RemainingUpload = remainingUpload;
        }

        public override bool Equals(AppState other)
        {
            return other is Syncing;
        }

        public override string ToString()
        {
            // The counts are left out of the text.
            return "Syncing";
        }
    }

    public class Offline : AppState
    {
        public override bool Equals(AppState other)
        {
            return other is Offline;
        }

        public override string ToString()
        {
            return "Offline";
        }
    }

    public class Active : AppState
    {
        public Active(int total) // To make the simpled pattern matching work
        {
            this.Total = total;
        }

        public int Total { get; private set; }

        public override bool Equals(AppState other)
        {
            return other is Active;
        }

        public override string ToString()
        {
            return "Active";
        }
    }
}
