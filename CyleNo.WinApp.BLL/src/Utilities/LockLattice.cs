/*
 * Serialises work on file-system paths with one reader-writer lock per normalised path, kept in a
 * dictionary guarded by _mutex. RunWithLock takes read locks on the ancestor directories longer
 * than minDirLength and a write lock on the target path (or on two targets), runs the callback,
 * then releases everything in reverse order. Because a write lock on a directory conflicts with
 * the read locks that operations beneath it hold, work on a folder excludes work inside it, while
 * siblings can run together. Each entry carries a holder count, and entries at zero are discarded
 * at the start of the next acquisition. LockLatticeFactory exposes the instance that callers
 * share.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

namespace CyleNo.WinApp.BLL.Utilities
{
    public class LockLattice
    {
        public LockLattice()
        {
            _readerWirterLocks = new Dictionary<string, Tuple<ReaderWriterLockSlim, Counter>>() { };
            _mutex = new object();
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(LockLattice));

        /// <summary>
        /// Maps a lower-cased full path to its lock and the number of callers currently holding it;
        /// the dictionary itself is only touched inside _mutex.
        /// </summary>
        private Dictionary<string, Tuple<ReaderWriterLockSlim, Counter>> _readerWirterLocks;

        private object _mutex;

        /// <summary>
        /// Static, so the number keeps growing across all instances; it only numbers debug log
        /// lines.
        /// </summary>
        private static int lockCounter = 0;

        /// <summary>
        /// Drops each entry whose holder count is zero; counts rise right after a lock is entered,
        /// still inside _mutex, so an entry in use is never removed.
        /// </summary>
        private void GarbageCollector()
        {
            List<string> removedItems = new List<string>();
            foreach (var item in _readerWirterLocks)
            {
                if(item.Value.Item2.Value == 0)
                {
                    removedItems.Add(item.Key);
                }
            }

            foreach(var item in removedItems)
            {
                _readerWirterLocks.Remove(item);
                _logger.PrettyDebug("Remove one entry", item);
            }

        }

        private class Counter
        {
            public int Value { get; set; }

            public Counter()
            {
                this.Value = 0;
            }
        }

        /// <summary>
        /// Creates the entry on first use with a count of zero; the caller raises the count once it
        /// has entered the lock.
        /// </summary>
        private Tuple<ReaderWriterLockSlim, Counter> GetLock(string key)
        {
            if (!_readerWirterLocks.ContainsKey(key))
                _readerWirterLocks[key] = new Tuple<ReaderWriterLockSlim, Counter>(new ReaderWriterLockSlim(), new Counter()); ;

            return _readerWirterLocks[key];
        }

        public void RunWithLock(string masterKey, int minDirLength, Action callback)
        {
            // Normalising makes differently written forms of one path, such as C:\Data\..\Data\a
            // and c:\data\a, share a single lock.
            masterKey = Path.GetFullPath(masterKey).ToLowerInvariant();

            List<string> compoundLocks = new List<string>();
            // The read locks taken, kept so that they are released without reading the shared
            // dictionary outside _mutex.
            var heldLocks = new Dictionary<string, Tuple<ReaderWriterLockSlim, Counter>>();
            Tuple <ReaderWriterLockSlim, Counter> locker = null;
            // All acquisition happens while holding _mutex, so callers acquire one at a time;
            // releases happen outside it, letting current holders finish while a caller waits
            // here.
            lock (_mutex)
            {
                _logger.PrettyDebug(string.Format("Entering the mutex for a lock ({0})", lockCounter++), masterKey);
                //Turn on a garbage collector for the global locking system
                GarbageCollector();

                string dir = masterKey;
                while (true)
                {
                    dir = Path.GetDirectoryName(dir);
                    if (dir.Length <= minDirLength)
                        break;
                    compoundLocks.Add(dir);
                }

                //Remove duplicate & sort lockers
                compoundLocks = compoundLocks.Distinct().OrderBy(x => x).ToList();

                // Read locks are entered in sorted order, so every caller takes shared ancestors
                // in the same sequence; a parent sorts before its children because it is their
                // prefix.
                foreach (var item in compoundLocks)
                {
                    var curLocker = GetLock(item);
                    _logger.PrettyDebug("Wait for a read lock.", item, curLocker.Item2.Value.ToString());
                    curLocker.Item1.EnterReadLock();
                    curLocker.Item2.Value++;
                    heldLocks[item] = curLocker;
                    _logger.PrettyDebug("Acquired a read lock.", item, curLocker.Item2.Value.ToString());
                }

                locker = GetLock(masterKey);

                _logger.PrettyDebug("Wait for a write lock.", masterKey, locker.Item2.Value.ToString());
                // EnterWriteLock blocks while any caller holds a read lock on this path, that is,
                // while work inside it is running.
                locker.Item1.EnterWriteLock();
                locker.Item2.Value++;
                _logger.PrettyDebug("Acquired a write lock.", masterKey, locker.Item2.Value.ToString());
            }


            try
            {
                // Exceptions from the callback are logged and passed on to the caller.
                callback();
            }
            catch(Exception ex)
            {
                _logger.ZPError(ex);
                throw;
            }
            finally
            {
                // Runs whether or not the callback threw; the write lock is released before the
                // ancestors' read locks, reversing the acquisition order.
                _logger.PrettyDebug("Start to release a write lock.", masterKey, locker.Item2.Value.ToString());
                locker.Item1.ExitWriteLock();
                _logger.PrettyDebug("Release a write lock.", masterKey);

                compoundLocks.Reverse();
                foreach (var item in compoundLocks)
                {
                    var curLocker = heldLocks[item];
                    _logger.PrettyDebug("Start to release a read lock.", item, curLocker.Item2.Value.ToString());
                    curLocker.Item1.ExitReadLock();
                    _logger.PrettyDebug("Release a read lock.", item);
                }

                // Counts are lowered only after the locks are exited, and under _mutex, so the
                // collector never sees a zero count for a lock still held.
                lock(_mutex)
                {
                    //!Carefully update write lock
                    locker.Item2.Value--;
                    //Atomitcally update the read locks
                    foreach (var item in compoundLocks)
                    {
                        var curLocker = heldLocks[item];
                        curLocker.Item2.Value--;
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as the single-path overload with two targets: ancestors of both paths are
        /// read-locked and both paths are write-locked.
        /// </summary>
        public void RunWithLock(string masterKey, string slaveKey, int minDirLength, Action callback)
        {
            masterKey = Path.GetFullPath(masterKey).ToLowerInvariant();
            // Normalised before its ancestors are taken, as the master key is.
            slaveKey = Path.GetFullPath(slaveKey).ToLowerInvariant();

            List<string> compoundLocks = new List<string>();
            var heldLocks = new Dictionary<string, Tuple<ReaderWriterLockSlim, Counter>>();
            Tuple <ReaderWriterLockSlim, Counter> locker1 = null, locker2 = null;
            lock (_mutex)
            {
                _logger.PrettyDebug(string.Format("Entering the mutex for a lock ({0})", lockCounter++), masterKey, string.IsNullOrEmpty(slaveKey) ? string.Empty : slaveKey);

                //Turn on a garbage collector for the global locking system
                GarbageCollector();

                string dir = masterKey;
                while (true)
                {
                    dir = Path.GetDirectoryName(dir);
                    if (dir.Length <= minDirLength)
                        break;
                    compoundLocks.Add(dir);
                }

                // Ancestors of both paths go into one list; for c:\x\a\f1 and c:\x\b\f2 with
                // minDirLength 4, the list becomes c:\x\a and c:\x\b, and c:\x itself is not
                // locked.
                dir = slaveKey;
                while (true)
                {
                    dir = Path.GetDirectoryName(dir);
                    if (dir.Length <= minDirLength)
                        break;
                    compoundLocks.Add(dir);
                }

                //Remove duplicate & sort lockers
                compoundLocks = compoundLocks.Distinct().OrderBy(x => x).ToList();

                foreach (var item in compoundLocks)
                {
                    var curLocker = GetLock(item);
                    _logger.PrettyDebug("Wait for a read lock.", item, curLocker.Item2.Value.ToString());
                    curLocker.Item1.EnterReadLock();
                    curLocker.Item2.Value++;
                    heldLocks[item] = curLocker;
                    _logger.PrettyDebug("Acquired a read lock.", item, curLocker.Item2.Value.ToString());
                }

                //Prevent from a deadlock
                string key1, key2;
                // Write locks are taken in a fixed order so two callers locking the same pair
                // cannot each hold one and wait for the other; only when String.Compare returns 1
                // is the slave key taken first.
                if (String.Compare(masterKey, slaveKey) == 1)
                {
                    key1 = slaveKey;
                    key2 = masterKey;
                }
                else
                {
                    key1 = masterKey;
                    key2 = slaveKey;
                }

                locker1 = GetLock(key1);

                _logger.PrettyDebug("Wait for a write lock.", key1, locker1.Item2.Value.ToString());
                locker1.Item1.EnterWriteLock();
                locker1.Item2.Value++;
                _logger.PrettyDebug("Acquired a write lock.", key1, locker1.Item2.Value.ToString());

                locker2 = GetLock(key2);

                _logger.PrettyDebug("Wait for another write lock.", key2, locker2.Item2.Value.ToString());
                locker2.Item1.EnterWriteLock();
                locker2.Item2.Value++;
                _logger.PrettyDebug("Acquired another write lock.", key2, locker2.Item2.Value.ToString());
            }

            try
            {
                callback();
            }
            catch(Exception ex)
            {
                _logger.ZPError(ex);
                throw;
            }
            finally
            {
                // The second write lock is released first, reversing acquisition; locker2 may hold
                // either key depending on the comparison above.
                _logger.PrettyDebug("Start to release another write lock.", slaveKey, locker2.Item2.Value.ToString());
                locker2.Item1.ExitWriteLock();
                _logger.PrettyDebug("Release another write lock.", slaveKey);

                _logger.PrettyDebug("Start to release a write lock.", masterKey, locker1.Item2.Value.ToString());
                locker1.Item1.ExitWriteLock();
                _logger.PrettyDebug("Release a write lock.", masterKey);

                compoundLocks.Reverse();
                foreach (var item in compoundLocks)
                {
                    var curLocker = heldLocks[item];
                    _logger.PrettyDebug("Start to release a read lock.", item, curLocker.Item2.Value.ToString());
                    curLocker.Item1.ExitReadLock();
                    _logger.PrettyDebug("Release a read lock.", item);
                }

                // Both write-lock counts and every ancestor count are lowered together under
                // _mutex, as in the single-path overload.
                lock(_mutex)
                {
                    //!Carefully update write lock
                    locker2.Item2.Value--;
                    locker1.Item2.Value--;
                    //Atomitcally update the read locks
                    foreach (var item in compoundLocks)
                    {
                        var curLocker = heldLocks[item];
                        curLocker.Item2.Value--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// All callers must go through this one instance; locks held in separately constructed
    /// LockLattice objects do not exclude each other.
    /// </summary>
    public static class LockLatticeFactory
    {
        private static LockLattice _instance = new LockLattice();
        public static LockLattice Instance { get { return _instance; } }
    }
}
