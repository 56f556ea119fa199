using System;
using CyleNo.WinApp.BLL.Integrity;

namespace CyleNo.WinApp.BLL.Users
{
    /// <summary>
    /// This class holds the responsibility to maintain synchronization metric between client and server
    /// </summary>
    public class UserSyncMetrics
    {
        // thread locker
        private readonly object _locker;

        // local instance data
        private int _localFileCounter;
        private int _localFolderCounter;
        private int _serverFileCounter;
        private int _serverFolderCounter;
        private int _fileMetadataCounter;
        private int _folderMetadataCounter;
        private Int64 _planCapacityMB;
        private Int64 _usageAmountMB;
        private Int64 _localUsageAmount;


        /// <summary>
        /// Intial instance variable
        /// </summary>
        internal UserSyncMetrics()
        {
            _locker = new object();
        }


        /// <summary>
        /// Local file counter
        /// </summary>
        public int LocalFileCounter
        {
            get
            {
                lock (_locker)
                {
                    return _localFileCounter;
                }
            }
        }

        /// <summary>
        /// Local folder counter
        /// </summary>
        public int LocalFolderCounter
        {
            get
            {
                lock (_locker)
                {
                    return _localFolderCounter;
                }
            }
        }


        /// <summary>
        /// Server file counter
        /// </summary>
        public int ServerFileCounter
        {
            get
            {
                lock (_locker)
                {
                    return _serverFileCounter;
                }
            }
        }

        /// <summary>
        /// Server folder counter
        /// </summary>
        public int ServerFolderCounter
        {
            get
            {
                lock (_locker)
                {
                    return _serverFolderCounter;
                }
            }
        }


        /// <summary>
        /// Metadata file counter
        /// </summary>
        public int FileMetadataCounter
        {
            get
            {
                lock (_locker)
                {
                    return _fileMetadataCounter;
                }
            }
        }


        /// <summary>
        /// Metadata folder counter
        /// </summary>
        public int FolderMetadataCounter
        {
            get
            {
                lock (_locker)
                {
                    return _folderMetadataCounter;
                }
            }
        }


        /// <summary>
        /// Plan capacity of user
        /// </summary>
        public Int64 PlanCapacity
        {
            get
            {
                lock (_locker)
                {
                    return _planCapacityMB;
                }
            }
            set
            {
                lock (_locker)
                {
                    _planCapacityMB = value;
                }
            }
        }


        /// <summary>
        /// Usage of user
        /// </summary>
        public Int64 UsageAmount
        {
            get
            {
                lock (_locker)
                {
                    return _usageAmountMB;
                }
            }
        }

        /// <summary>
        /// Local Usage of user
        /// </summary>
        public Int64 LocalUsageAmount
        {
            get
            {
                lock (_locker)
                {
                    return _localUsageAmount;
                }
            }
        }

        /// <summary>
        /// The input is already in megabytes, so the unit scale starts at MB.
        /// </summary>
        static readonly String[] FormatMBs_sizes = {"MB", "GB", "TB" };
        /// <summary>
        /// Format the usage in M.
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        public static String FormatMBs(Int64 len)

        {
            int order = 0;
            // 1536 MB prints "1.5 GB", and values past TB stay in TB.
            double size = len;
            while (size >= 1024 && order + 1 < FormatMBs_sizes.Length) {
                order++;
                size = size/1024;
            }

            return String.Format("{0:0.##} {1}", size, FormatMBs_sizes[order]);
        }


        /// <summary>
        /// Input is in bytes. 5,000,000 becomes 4.77 MB.
        /// </summary>
        static readonly String[] Format_sizes = { "B", "KB", "MB", "GB", "TB" };
        /// <summary>
        /// General function to format the size
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        public static String FormatSize(Int64 len)

        {
            int order = 0;
            double size = len;
            while (size >= 1024 && order + 1 < Format_sizes.Length)
            {
                order++;
                size = size/1024 ;
            }

            return String.Format("{0:0.##} {1}", size, Format_sizes[order]);
        }


        /// <summary>
        /// Formated capacity
        /// </summary>
        public string FormatedCapacity
        {
            get
            {
                lock (_locker)
                {
                    return FormatMBs(_planCapacityMB);
                }
            }
        }


        /// <summary>
        /// Forated usage
        /// </summary>
        public string FormatedUsage
        {
            get
            {
                lock (_locker)
                {
                    var usage = FormatMBs(_usageAmountMB);
                    // The local usage string is computed but not returned; only the server usage
                    // is shown.
                    var localUsage = FormatSize(_localUsageAmount);
                    return usage;
                }
            }
        }

        /// <summary>
        /// Check if the storage is full
        /// </summary>
        public bool IsStorageFull
        {
            get
            {
                lock (_locker)
                {
                    // Full only once usage exceeds capacity by more than 3 MB. Capacity 100 is
                    // full at usage 104, not 103.
                    return _planCapacityMB-_usageAmountMB < -3;
                }
            }
        }

        /// <summary>
        /// Check if the capacity and remained UsageAmount is enough in server
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        public bool HaveEnoughStorage(Int64 len)
        {
            lock (_locker)
            {
                // Strict less-than, so a file that would exactly fill the plan is refused. len
                // must be in the same MB unit.
                return (_usageAmountMB + len) < _planCapacityMB;
            }
        }

        #region Calculate remainder, difference and total

        /// <summary>
        /// Calculate remaining files and folders to upload; and remaining files and folders to download
        /// Return item1: local remaining; item2: server remaining
        /// </summary>
        public Tuple<int, int> CalculateRemainings()
        {
            lock (_locker)
            {
                var metadataT = _fileMetadataCounter + _folderMetadataCounter;
                // Absolute values discard the direction; CalculateDifferences keeps the sign for
                // callers that need it.
                var localRemaining = Math.Abs(metadataT - _localFileCounter - _localFolderCounter);
                var serverRemaining = Math.Abs(metadataT - _serverFileCounter - _serverFolderCounter);
                return new Tuple<int, int>(localRemaining, serverRemaining);
            }
        }


        /// <summary>
        /// Calculate difference between metadata, local collection, and server collection
        /// This is used for sanity check
        /// </summary>
        /// <returns></returns>
        public Tuple<int, int> CalculateDifferences()
        {
            lock (_locker)
            {
                var metadataT = _fileMetadataCounter + _folderMetadataCounter;

                // Positive means metadata has more entries than local files plus folders, and
                // negative means fewer. Metadata 10, local 12 gives -2.
                var localDiff = metadataT - _localFileCounter - _localFolderCounter;
                var serverDiff = metadataT - _serverFileCounter - _serverFolderCounter;

                return new Tuple<int, int>(localDiff, serverDiff);
            }
        }

        /// <summary>
        /// Calculate to see if the usage between local and remote is the same usage
        /// </summary>
        /// <returns></returns>
        public Int64 CalculateUsageDifference()
        {
            lock (_locker)
            {
                // The monitor lock is re-entrant, so calling the locking getters here does not
                // deadlock. The server value is in MB, so the local byte total is taken in MB too.
                return UsageAmount - LocalUsageAmount / (1024 * 1024);
            }
        }

        /// <summary>
        /// Calculate total local file and folders
        /// </summary>
        /// <returns></returns>
        public int CaculateTotal()
        {
            lock (_locker)
            {
                return _localFileCounter + _localFolderCounter;
            }
        }


        #endregion


        #region Update three groups of statistic information

        /// <summary>
        /// This is to calculate local collection
        /// </summary>
        /// <param name="fileCounter"></param>
        /// <param name="folderCounter"></param>
        public void UpdateLocalCounters(int? fileCounter = null, int? folderCounter = null)
        {
            lock (_locker)
            {
                // A null argument leaves that counter unchanged, so one counter can be set alone.
                if (fileCounter != null)
                {
                    _localFileCounter = fileCounter.Value;
                }
                if (folderCounter != null)
                {
                    _localFolderCounter = folderCounter.Value;
                }
            }
        }

        /// <summary>
        /// Add pace to file system counter
        /// </summary>
        /// <param name="isFile"></param>
        /// <param name="pace"></param>
        public void UpdateLocalCounterBy(bool isFile, int pace = 1)
        {
            lock (_locker)
            {
                if (isFile)
                {
                    // There is no lower bound, so a negative pace can make the counter negative.
                    _localFileCounter += pace;
                }
                else
                {
                    _localFolderCounter += pace;
                }
            }
        }

        /// <summary>
        /// This is to calculate collection
        /// </summary>
        /// <param name="fileCounter"></param>
        /// <param name="folderCounter"></param>
        public void UpdateMetadataCounters(int? fileCounter = null, int? folderCounter = null)
        {
            lock (_locker)
            {
                if (fileCounter != null)
                {
                    _fileMetadataCounter = fileCounter.Value;
                }
                if (folderCounter != null)
                {
                    _folderMetadataCounter = folderCounter.Value;
                }
            }
        }

        /// <summary>
        /// Add to metadata counter
        /// </summary>
        /// <param name="isFile"></param>
        /// <param name="pace"></param>
        public void UpdateMetadataCounterBy(bool isFile, int pace = 1)
        {
            lock (_locker)
            {
                if (isFile)
                {
                    _fileMetadataCounter += pace;
                }
                else
                {
                    _folderMetadataCounter += pace;
                }
            }
        }


        /// <summary>
        /// This is to calculate server collection
        /// </summary>
        /// <param name="fileCounter"></param>
        /// <param name="folderCounter"></param>
        public void UpdateSeverCounters(int? fileCounter = null, int? folderCounter = null)
        {
            lock (_locker)
            {
                if (fileCounter != null)
                {
                    _serverFileCounter = fileCounter.Value;
                }
                if (folderCounter != null)
                {
                    _serverFolderCounter = folderCounter.Value;
                }
            }
        }


        /// <summary>
        /// This method is to update usage information as plan capacity and user's storage usage
        /// </summary>
        /// <param name="planCapcity"></param>
        /// <param name="serverUsage"></param>
        public void UpdateUsage(Int64? planCapcity, Int64? serverUsage)
        {
            lock (_locker)
            {
                if (planCapcity != null)
                {
                    _planCapacityMB = planCapcity.Value;
                }
                if (serverUsage != null)
                {
                    _usageAmountMB = serverUsage.Value;
                }
            }
        }


        /// <summary>
        /// This method is to incrementally update usage
        /// </summary>
        /// <param name="increase"></param>
        /// <param name="amount"></param>
        public void UpdateUsageBy(bool increase, Int64 amount)
        {
            lock (_locker)
            {
                // Decreases clamp server usage at 0. Usage 5 minus 8 gives 0.
                _usageAmountMB = increase ?
                    _usageAmountMB + amount :
                    (_usageAmountMB - amount > 0 ? _usageAmountMB - amount : 0);
            }
        }


        /// <summary>
        /// This method is to incrementally update local usage
        /// </summary>
        public void UpdateLocalUsageBy(bool increase, Int64 amount)
        {
            lock (_locker)
            {
                // Unlike UpdateUsageBy, local usage is not clamped and can go negative.
                _localUsageAmount = increase
                                        ? _localUsageAmount + amount
                                        : (_localUsageAmount - amount);
            }
        }

        public void UpdateLocalUsage(Int64 amount)
        {
            lock (_locker)
            {
                _localUsageAmount = amount;
            }
        }

        #endregion
    }
}
