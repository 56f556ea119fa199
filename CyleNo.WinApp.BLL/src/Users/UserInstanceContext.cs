/*
 * Keeps a user's four revision counters (server, local, sharelink, group) together with the
 * per-user file helpers, all built from one file-system context. Revision setters drop negative or
 * unchanged values, and each real change is written to the sync status file through
 * SerializeRevisions. That write merges field by field with what is already stored, keeping the
 * larger value, so this class never lowers a stored revision. LoadRevisionsFromDisk applies the
 * same larger-wins merge in the other direction, from disk into memory. Start and Stop attach and
 * detach the local file event handler.
 */
using log4net;
using System;
using CyleNo.WinApp.BLL.Events;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Persistent;
using CyleNo.WinApp.BLL.Operations;
using CyleNo.WinApp.BLL.EventHandlers;
using CyleNo.WinApp.BLL.Integrity;
using CyleNo.WinApp.BLL.Utilities;


namespace CyleNo.WinApp.BLL.Users
{
    /// <summary>
    /// User instance data
    /// 
    /// This class holds 
    /// - revision number; 
    /// - safe file system access method
    /// - local file system handler
    /// - local file system entire scanner
    /// These four instances are important because 
    /// (1) safety methods supports SafeMove, SafeCopy, SafeDelete, etc.
    /// (2) local file system handler handles the most important events
    /// (3) local file system scanner scans the entire folder to see if any change
    /// </summary>
    public class UserInstanceContext
    {
        // locks
        private readonly object _revisionLock;
        /// <summary>
        /// The constructor points both of these at _revisionLock, so sharelink and group access
        /// share the revision lock.
        /// </summary>
        private readonly object _sharelinkRevisionLock;
        private readonly object _groupRevisionLock;
        // local instances variables 
        private Int64 _localRevision;
        private Int64 _serverRevision;
        private Int64 _sharelinkRevision;
        private Int64 _groupRevision;
        public string planName;

        private readonly UserFileSystemContext _fileSystemContext;
        private readonly SafeFileMethods _safeFileMethods;
        private readonly LocalFileEventHandler _localFileHandler;
        private readonly CheckEntireLocalData _localFileSystemScanner;
        private readonly SyncActivityService _syncActivityService;
        private readonly WorkingFolderMonitor _contentChangingFolders;

        #region private methods
        /// <summary>
        /// Runs inside a setter's lock; the getters it calls take the same lock again, which works
        /// because a monitor lock is re-entrant for the thread that holds it.
        /// </summary>
        private void SerializeRevisions()
        {
            ISyncStatusRepo syncStatusRepo = RepositoryTableFactory.CreateOrGetSyncStatusRepo();
            var syncStatus = syncStatusRepo.Load(_fileSystemContext.UserSyncStatusFullPath);

            // Starts from the stored values so any field that is not larger in memory is written
            // back unchanged.
            var newSyncStatus = new SyncStatus
                {
                    ServerRevision = syncStatus.ServerRevision,
                    LocalRevision = syncStatus.LocalRevision,
                    SharelinkRevision = syncStatus.SharelinkRevision,
                    GroupRevision = syncStatus.GroupRevision
                };
            // Larger wins: stored 40 and in-memory 35 keeps 40; stored 40 and in-memory 42 writes
            // 42.
            if (ServerRevision > syncStatus.ServerRevision)
            {
                newSyncStatus.ServerRevision = ServerRevision;
            }
            if (LocalRevision > syncStatus.LocalRevision)
            {
                newSyncStatus.LocalRevision = LocalRevision;
            }
            if (SharelinkRevision > syncStatus.SharelinkRevision)
            {
                newSyncStatus.SharelinkRevision = SharelinkRevision;
            }
            if (GroupRevision > syncStatus.GroupRevision)
            {
                newSyncStatus.GroupRevision = GroupRevision;
            }
            syncStatusRepo.Update(_fileSystemContext.UserSyncStatusFullPath, newSyncStatus);
        }
        /// <summary>
        /// Only raises the in-memory fields and does not write anything back; a field already above
        /// the stored value keeps its own value.
        /// </summary>
        public void LoadRevisionsFromDisk()
        {
            ISyncStatusRepo syncStatusRepo = RepositoryTableFactory.CreateOrGetSyncStatusRepo();
            var syncStatus = syncStatusRepo.Load(_fileSystemContext.UserSyncStatusFullPath);

            if (syncStatus.ServerRevision > _serverRevision)
            {
                _serverRevision = syncStatus.ServerRevision;
            }
            if (syncStatus.LocalRevision > _localRevision)
            {
                _localRevision = syncStatus.LocalRevision;
            }
            if (syncStatus.SharelinkRevision > _sharelinkRevision)
            {
                _sharelinkRevision = syncStatus.SharelinkRevision;
            }
            if (syncStatus.GroupRevision > _groupRevision)
            {
                _groupRevision = syncStatus.GroupRevision;
            }
        }

        #endregion


        #region Setters and Getters

        /// <summary>
        /// Revision has the descrimination; setter and getter to synchronization repository
        /// </summary>

        public Int64 ServerRevision
        {
            get
            {
                lock (_revisionLock)
                {
                    return _serverRevision;
                }
            }
            set
            {
                // A negative value is dropped without an error, and the lock is not taken.
                if (value < 0)
                {
                    return;
                }
                lock (_revisionLock)
                {
                    // Skipping equal values avoids a file read and write when nothing changes.
                    if (_serverRevision != value)
                    {
                        _serverRevision = value;
                        // Called while the lock is still held, so another revision write cannot
                        // slip in between the field change and the file update.
                        SerializeRevisions();
                    }
                }
            }
        }
        public Int64 LocalRevision
        {
            get
            {
                lock (_revisionLock)
                {
                    return _localRevision;
                }
            }
            set
            {
                // Same rules as ServerRevision: negatives are dropped and only a real change
                // reaches disk.
                if (value < 0)
                {
                    return;
                }
                lock (_revisionLock)
                {
                    if (_localRevision != value)
                    {
                        _localRevision = value;
                        SerializeRevisions();
                    }
                }
            }
        }
        /// <summary>
        /// Moves the local revision forward only by exactly one step: with local 10, revision 11
        /// sets local to 11 and raises server to 11 if it was lower; revision 12 or 10 changes
        /// nothing. Nothing is written to disk here, so the new values are stored only when a later
        /// setter calls SerializeRevisions.
        /// </summary>
        public void MaybeUpdateRevisions(Int64 revision)
        {
            lock (_revisionLock)
            {
                if (revision - _localRevision == 1)
                {
                    _localRevision = revision;
                    // The server revision can only go up here, never down to match the local one.
                    if (_serverRevision < revision)
                    {
                        _serverRevision = revision;
                    }
                }
            }
        }

        public Int64 SharelinkRevision
        {
            get
            {
                lock (_sharelinkRevisionLock)
                {
                    return _sharelinkRevision;
                }
            }
            // Uses the shared revision lock through its alias, so its disk write cannot overlap a
            // write from another revision setter.
            set
            {
                if (value < 0)
                {
                    return;
                }
                lock (_sharelinkRevisionLock)
                {
                    if (_sharelinkRevision != value)
                    {
                        _sharelinkRevision = value;
                        SerializeRevisions();
                    }
                }
            }
        }
        public Int64 GroupRevision
        {
            get
            {
                lock (_groupRevisionLock)
                {
                    return _groupRevision;
                }
            }
            // Same rules as the other revision setters: negatives are dropped and only a real
            // change is written to disk.
            set
            {
                if (value < 0)
                {
                    return;
                }
                lock (_groupRevisionLock)
                {
                    if (_groupRevision != value)
                    {
                        _groupRevision = value;
                        SerializeRevisions();
                    }
                }
            }
        }


        /// <summary>
        /// Safe file system access method
        /// </summary>
        public SafeFileMethods SafeFileMethods
        {
            get
            {
                return _safeFileMethods;
            }
        }


        /// <summary>
        /// Local file system observer
        /// </summary>
        public LocalFileEventHandler LocalFileHandler
        {
            get
            {
                return _localFileHandler;
            }
        }

        /// <summary>
        /// Local file system scanner
        /// </summary>
        public CheckEntireLocalData LocalFileSystemScanner
        {
            get
            {
                return _localFileSystemScanner;
            }
        }

        public SyncActivityService SyncActivityService
        {
            get
            {
                return _syncActivityService;
            }
        }

        public WorkingFolderMonitor ContentChangingFolders
        {
            get { return _contentChangingFolders; }
        }
        #endregion


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileSystemContext"></param>
        internal UserInstanceContext(UserFileSystemContext fileSystemContext, UserSyncMetrics syncMetrics)
        {
            // One lock guards all four revisions: each setter reads the others while it writes
            // the status file, so separate locks could wait on each other for ever.
            _revisionLock = new object();
            _groupRevisionLock = _revisionLock;
            _sharelinkRevisionLock = _revisionLock;
            _fileSystemContext = fileSystemContext;
            // Each helper below is given the same file-system context, so they all work on the
            // same user's folders.
            _syncActivityService = new SyncActivityService(_fileSystemContext);
            _safeFileMethods = new SafeFileMethods(_fileSystemContext);
            _localFileSystemScanner = new CheckEntireLocalData(_fileSystemContext);
            // The handler also receives the shared sync metrics, which the other helpers here are
            // not given.
            _localFileHandler = new LocalFileEventHandler(_fileSystemContext, syncMetrics);
            // The callback rescans one folder through the scanner; it reads LocalFileSystemScanner
            // each time it runs, and that field is already set on the line above.
            _contentChangingFolders =
                new WorkingFolderMonitor(
                    x => LocalFileSystemScanner.ScanSingleFolder(x, null, false, true));
        }

        /// <summary>
        /// Start to observe directory
        /// </summary>
        public void Start()
        {
            // Call after construction to begin reacting to local file events; nothing is observed
            // until then.
            _localFileHandler.Register();
        }


        /// <summary>
        /// Stop to observe directory
        /// </summary>
        public void Stop()
        {
            // Undoes the registration from Start; the revision counters and helpers stay as they
            // are.
            _localFileHandler.UnRegister();
        }
    }
}
