/*
 * Persists three kinds of small XML documents under caller-supplied file paths: verification
 * statistics, sync revision counters, and a list of per-item property records. A static factory
 * hands out one shared instance of each repository. Each repository follows the same pattern: a
 * File.Exists check, then a ReaderWriterLockSlim read or write lock around a load through
 * Helper.LoadSafely, an in-memory XElement edit, and a write back through Helper.SaveSafetly or
 * the inherited InsertObject. Update methods switch to an insert path when the file does not yet
 * exist, and that path first saves a document holding a comment and an empty root. Exceptions are
 * logged with ZeroPenaltyLogger.ZPError and turned into a default object, an empty list or a false
 * return rather than rethrown.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using log4net;
using CyleNo.WinApp.BLL.Utilities;
using System.Xml.XPath;
using System.IO;
using System.Threading;
using CyleNo.WinApp.BLL.Events;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;

namespace CyleNo.WinApp.BLL.Persistent
{
    /// <summary>
    /// Stores one statistics record as three child elements under the root. A single lock instance
    /// guards every file path passed to this object, so a read of one file still waits for a writer
    /// working on any other file.
    /// </summary>
    internal class StatisticsTable : XMLAccessor, IStatisticsTable, IDisposable
    {

        #region Private memebers
        private static readonly ILog _logger = LogManager.GetLogger(typeof(StatisticsTable));
        private const string ElementComment = "CyleNo generated statistics; Do NOT touch it.";
        private const string ElementRoot = "Root";
        /// <summary>
        /// These element names form the file schema, and Load, Update and Insert must all use the
        /// same name for a value to round-trip.
        /// </summary>
        private const string ElementProgress = "VerificationProgress";
        private const string ElementRevision = "VerificationTargetRevision";
        private const string ElementCreatedOn = "VerificationCreatedOn";

        /// <summary>
        /// Created with the default no-recursion policy, so Update must call Insert before entering
        /// this lock. Entering the write lock again on the same thread would throw
        /// LockRecursionException.
        /// </summary>
        private readonly ReaderWriterLockSlim readerWriterLock;
        #endregion

        internal StatisticsTable()
        {
            this.readerWriterLock = new ReaderWriterLockSlim();
        }

        #region IStatisticsTable Implement

        /// <summary>
        /// Returns a fresh Statistics when the file is missing or anything fails while reading, so
        /// a caller cannot tell a missing file from an unreadable one. The existence check runs
        /// before the read lock is taken.
        /// </summary>
        public Statistics Load(string xmlFile)
        {
            if (!File.Exists(xmlFile))
            {
                return new Statistics();
            }

            this.readerWriterLock.EnterReadLock();

            try
            {
                XElement root = Helper.LoadSafely(xmlFile).Root;

                // The start time is stored as DateTime ticks. A stored 0 therefore reads back as
                // DateTime.MinValue, and the DateTimeKind is not kept.
                Statistics ret = new Statistics()
                    {
                        VerificationStartRevision = GetValue<long>(root, ElementRevision),
                        VerificationProgress = GetValue<int>(root, ElementProgress),
                        VerficationStartedOn = new DateTime(GetValue<long>(root, ElementCreatedOn))
                    };

                return ret;
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
                return new Statistics();
            }
            finally
            {
                // Released in finally so an exception while loading or parsing never leaves the
                // lock held.
                this.readerWriterLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Rewrites only the one element picked by elemPos and leaves the other two as stored. Any
        /// elemPos other than VerificationProgress or VerificationStartRevision writes the start
        /// time. When the file is absent, all three values of stat are written through Insert
        /// instead, whatever elemPos says.
        /// </summary>
        public bool Update(string xmlFile, Statistics stat, Statistics.ElementEnum elemPos)
        {
            bool ret = true;

            if (!File.Exists(xmlFile))
            {
                return Insert(xmlFile, stat);
            }

            this.readerWriterLock.EnterWriteLock();

            try
            {
                // The whole file is loaded, one element is edited and the whole document is saved.
                // The write lock therefore covers both the load and the save, so a concurrent
                // writer's change cannot slip in between them and be lost.
                XDocument xmldoc = Helper.LoadSafely(xmlFile);
                XElement rootnode = xmldoc.Root;

                if (elemPos == Statistics.ElementEnum.VerificationProgress)
                {
                    // Element returns null when the node is absent. The resulting
                    // NullReferenceException is caught below and reported as a false return, with
                    // nothing saved.
                    rootnode.Element(ElementProgress).Value = stat.VerificationProgress.ToString();
                }
                else if (elemPos == Statistics.ElementEnum.VerificationStartRevision)
                {
                    rootnode.Element(ElementRevision).Value = stat.VerificationStartRevision.ToString();
                }
                else
                {
                    // Stored as ticks to match what Load reads back with new DateTime(long).
                    rootnode.Element(ElementCreatedOn).Value = stat.VerficationStartedOn.Ticks.ToString();
                }

                Helper.SaveSafetly(xmldoc, xmlFile);
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
                ret = false;
            }
            finally
            {
                this.readerWriterLock.ExitWriteLock();
            }

            return ret;
        }

        /// <summary>
        /// Creates the file if needed, then passes each of the three statistics elements to the
        /// inherited InsertObject, all while holding the write lock. An exception part way through
        /// skips the remaining calls and returns false.
        /// </summary>
        private bool Insert(string xmlFile, Statistics stat)
        {
            bool ret = true;

            this.readerWriterLock.EnterWriteLock();

            try
            {
                // Checked again inside the write lock because another thread may have created the
                // file after Update's unlocked check. Without this recheck, the empty document
                // would be saved over that file.
                if (!File.Exists(xmlFile))
                {
                    // A new file holds the warning comment followed by an empty root element.
                    XDocument document = new XDocument(new XComment(ElementComment), new XElement(ElementRoot));
                    Helper.SaveSafetly(document, xmlFile);
                }

                InsertObject(xmlFile, new XElement(ElementRevision, stat.VerificationStartRevision));
                InsertObject(xmlFile, new XElement(ElementProgress, stat.VerificationProgress));
                InsertObject(xmlFile, new XElement(ElementCreatedOn, stat.VerficationStartedOn.Ticks.ToString()));
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
                ret = false;
            }
            finally
            {
                this.readerWriterLock.ExitWriteLock();
            }

            return ret;
        }

        #endregion

        /// <summary>
        /// Disposes the shared lock. Afterwards any call that reaches the lock throws
        /// ObjectDisposedException, while Load on a missing file still returns before touching it.
        /// </summary>
        public void Dispose()
        {
            this.readerWriterLock.Dispose();
        }
    }

    /// <summary>
    /// Keeps four revision counters in one XML file per path. It uses the same single-lock and
    /// insert-on-missing pattern as the statistics table, but Update always rewrites all four
    /// values.
    /// </summary>
    public class SyncStatusRepo : XMLAccessor, ISyncStatusRepo, IDisposable
    {
        #region Private memebrs
        private const string ElementComment = "CyleNo generated sync satus; Do NOT touch it.";
        private const string ElementRoot = "Root";
        private const string ElementServerRevision = "ServerRevision";
        private const string ElementLocalRevisioin = "LocalRevision";
        private const string ElementSharelinkRevision = "SharelinkRevision";
        private const string ElementGroupRevision = "GroupRevision";
        
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SyncStatusRepo));
        private readonly ReaderWriterLockSlim readerWriterLock;
        #endregion

        internal SyncStatusRepo()
        {
            this.readerWriterLock = new ReaderWriterLockSlim();
        }

        #region ISyncStatusRepo Implement

        /// <summary>
        /// Any failure after the existence check yields a SyncStatus with default values, logged
        /// but not rethrown.
        /// </summary>
        public SyncStatus Load(string xmlFile)
        {
            if (!File.Exists(xmlFile))
            {
                return new SyncStatus();
            }

            this.readerWriterLock.EnterReadLock();

            try
            {
                XElement root = Helper.LoadSafely(xmlFile).Root;

                SyncStatus ret = new SyncStatus()
                {
                    ServerRevision = GetValue<long>(root, ElementServerRevision),
                    LocalRevision = GetValue<long>(root, ElementLocalRevisioin),
                    SharelinkRevision = GetValue<long>(root, ElementSharelinkRevision),
                    GroupRevision = GetValue<long>(root, ElementGroupRevision)
                };

                return ret;
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
                return new SyncStatus();
            }
            finally
            {
                this.readerWriterLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Overwrites all four counters in place. If any of the four elements is missing from an
        /// existing file, the null returned by Element makes the assignment throw, the file is left
        /// unsaved and false is returned.
        /// </summary>
        public bool Update(string xmlFile, SyncStatus stat)
        {
            bool ret = true;

            if (!File.Exists(xmlFile))
            {
                // Called before the write lock is entered because the lock is not recursive and
                // Insert takes it itself.
                return Insert(xmlFile, stat);
            }

            this.readerWriterLock.EnterWriteLock();

            try
            {
                XDocument xmldoc = Helper.LoadSafely(xmlFile);
                XElement rootnode = xmldoc.Root;

                rootnode.Element(ElementServerRevision).Value = stat.ServerRevision.ToString();
                rootnode.Element(ElementLocalRevisioin).Value = stat.LocalRevision.ToString();
                rootnode.Element(ElementSharelinkRevision).Value = stat.SharelinkRevision.ToString();
                rootnode.Element(ElementGroupRevision).Value = stat.GroupRevision.ToString();

                Helper.SaveSafetly(xmldoc, xmlFile);
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
                ret = false;
            }
            finally
            {
                this.readerWriterLock.ExitWriteLock();
            }

            return ret;
        }

        /// <summary>
        /// Hands the four counters to InsertObject one at a time while holding the write lock. An
        /// exception part way through stops the remaining calls and returns false.
        /// </summary>
        private bool Insert(string xmlFile, SyncStatus stat)
        {
            bool ret = true;

            this.readerWriterLock.EnterWriteLock();

            try
            {
                // Rechecked under the lock so a file created by another thread since Update's
                // check is not replaced by an empty document.
                if (!File.Exists(xmlFile))
                {
                    XDocument document = new XDocument(new XComment(ElementComment), new XElement(ElementRoot));
                    Helper.SaveSafetly(document, xmlFile);
                }

                InsertObject(xmlFile, new XElement(ElementServerRevision, stat.ServerRevision));
                InsertObject(xmlFile, new XElement(ElementLocalRevisioin, stat.LocalRevision));
                InsertObject(xmlFile, new XElement(ElementSharelinkRevision, stat.SharelinkRevision));
                InsertObject(xmlFile, new XElement(ElementGroupRevision, stat.GroupRevision));
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
                ret = false;
            }
            finally
            {
                this.readerWriterLock.ExitWriteLock();
            }

            return ret;
        }

        #endregion

        /// <summary>
        /// Disposes the lock; any later call that needs it throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            this.readerWriterLock.Dispose();
        }
    }

    /// <summary>
    /// Stores many property records, one Prop element each, in a file per path, with a separate
    /// lock for each file so work on different files does not contend. Records are matched by UId,
    /// then GlobalId, then GlobalHash, in that order of preference.
    /// </summary>
    internal class ObjectPropertiesRepositoryTable : XMLAccessor, IObjectPropertiesRepositoryTable
    {

        #region Private memebrs
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ObjectPropertiesRepositoryTable));
        private const string ElementComment = "CyleNo generated properties; Do NOT touch it!";
        private const string ElementRoot = "Props";
        private const string ElementNode = "Prop";
        private const string ElementUId = "UId";
        private const string ElementGId = "GId";
        private const string ElementGHash = "GHash";
        private const string ElementName = "Name";
        private const string ElementPath = "Path";
        private const string ElementSize = "Size";
        private const string ElementIsFolder = "Folder";
        private const string ElementBlobId = "BId";
        private const string ElementStateId = "SId";
        private const string ElementRevision = "Rev";
        private const string ElementMD5 = "MD5";
        private const string ElementLastModifiedOn = "Date";
        private const string ElementGPId = "GPId";
        private const string ElementGPHash = "GPHash";
        private const string ElementIsShared = "IsSharedViaSharelink";
        /// <summary>
        /// Maps a full file path to its lock. An entry is created on first use and reused by every
        /// later call on the same path.
        /// </summary>
        private ConcurrentDictionary<string, ReaderWriterLockSlim> readerWirterLocks;
        #endregion

        internal ObjectPropertiesRepositoryTable()
        {
            this.readerWirterLocks = new ConcurrentDictionary<string, ReaderWriterLockSlim>();
        }

        /// <summary>
        /// Normalizes the key with Path.GetFullPath, so "data\\a.xml" and ".\\data\\a.xml" resolved
        /// against the same current directory share one lock. Paths are compared ordinally and
        /// case-sensitively, so differently cased spellings of one file get different locks. Under
        /// a race GetOrAdd may run the factory more than once, but only one lock is stored and
        /// returned. Enter and exit each call this method, so both calls must resolve to the same
        /// full path.
        /// </summary>
        public ReaderWriterLockSlim ReaderWriterLock(string key)
        {
            key = Path.GetFullPath(key);

            return this.readerWirterLocks.GetOrAdd(key, k => new ReaderWriterLockSlim());
        }

        #region IObjectPropertiesTable Implement

        /// <summary>
        /// Turns each Prop element into a T through PropertyFactory.Load, telling the factory
        /// whether T is exactly SyncMetadata or SyncActivity. ToList runs inside the try, so
        /// parsing finishes while the read lock is held and any parse error reaches the catch. A
        /// missing file or any failure gives an empty list.
        /// </summary>
        public IEnumerable<T> LoadObjectProperties<T>(string xmlFile, bool disableLock = false)
            where T : ObjectProperties
        {
            Type generic = typeof(T);
            bool isMetadata = generic == typeof(SyncMetadata);
            bool isSyncActivity = generic == typeof(SyncActivity);

            if (!File.Exists(xmlFile))
            {
                return new List<T>();
            }

            // With disableLock true, no lock is entered or exited here, so any exclusion is left
            // to the caller.
            if (!disableLock)
                this.ReaderWriterLock(xmlFile).EnterReadLock();

            try
            {
                // Descendants finds Prop elements at any depth, not only as direct children of the
                // root.
                return Helper.LoadSafely(xmlFile)
                    .Descendants(ElementNode).Select(p =>
                    {
                        string UId = GetValue<string>(p, ElementUId);
                        long gId = GetValue<long>(p, ElementGId);
                        string ghash = GetValue<string>(p, ElementGHash);
                        string name = GetValue<string>(p, ElementName);
                        string path = GetValue<string>(p, ElementPath);
                        long size = GetValue<long>(p, ElementSize);
                        bool folder = GetValue<bool>(p, ElementIsFolder);
                        string blobid = GetValue<string>(p, ElementBlobId);
                        int stateid = GetValue<int>(p, ElementStateId);
                        long revision = GetValue<long>(p, ElementRevision);
                        string md5 = GetValue<string>(p, ElementMD5);
                        // Date holds raw ticks, written from LastModifiedOn.Ticks by both write
                        // paths.
                        DateTime lastmodifiedOn = new DateTime(GetValue<long>(p, ElementLastModifiedOn));
                        long gpId = GetValue<long>(p, ElementGPId);
                        string gpHash = GetValue<string>(p, ElementGPHash);
                        bool issharedviashareLink = GetValue<bool>(p, ElementIsShared);

                        // The as cast gives null instead of throwing when the factory's result is
                        // not a T, so the list can contain null entries.
                        return PropertyFactory.Load(isMetadata, isSyncActivity, UId, gId, ghash, gpId, gpHash, name, path, size, folder, 
                            blobid, md5, lastmodifiedOn, stateid, issharedviashareLink, revision) as T;
                    }).ToList();
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
            }
            finally
            {
                if (!disableLock)
                    this.ReaderWriterLock(xmlFile).ExitReadLock();
            }

            return new List<T>();
        }

        /// <summary>
        /// Removes every Prop matching the record's key and saves the file. A missing file counts
        /// as success because there is nothing to delete.
        /// </summary>
        public bool DeleteObjectProperties(string xmlFile, ObjectProperties properties, bool disableLock)
        {
            bool ret = true;

            if (!File.Exists(xmlFile))
            {
                return true;
            }

            if (!disableLock)
                this.ReaderWriterLock(xmlFile).EnterWriteLock();

            try
            {
                XDocument xmldoc = Helper.LoadSafely(xmlFile);
                // A non-empty UId is compared case-insensitively; otherwise a positive GlobalId is
                // compared exactly; otherwise GlobalHash is compared with ordinal equality. For
                // example, a null UId and GlobalId 0 with GlobalHash "h1" removes only records
                // whose GHash is exactly "h1". Extensions.Remove copies the matches into a list
                // before detaching them, so removing while the query walks the document is
                // supported.
                if (!string.IsNullOrEmpty(properties.UId))
                    xmldoc.Descendants(ElementNode).Where(p => string.Compare(GetValue<string>(p, ElementUId), properties.UId, true) == 0).Remove();
                else if (properties.GlobalId > 0)
                    xmldoc.Descendants(ElementNode).Where(p => GetValue<long>(p, ElementGId) == properties.GlobalId).Remove();
                else
                    xmldoc.Descendants(ElementNode).Where(p => GetValue<string>(p, ElementGHash) == properties.GlobalHash).Remove();

                Helper.SaveSafetly(xmldoc, xmlFile);
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
                ret = false;
            }
            finally
            {
                if (!disableLock)
                    this.ReaderWriterLock(xmlFile).ExitWriteLock();
            }

            return ret;
        }

        /// <summary>
        /// Works like DeleteObjectProperties, but each Prop element is tested with a
        /// caller-supplied predicate. It always takes the file's write lock, so a thread that
        /// already holds that lock must not call it, or LockRecursionException results.
        /// </summary>
        public bool DeleteObjectPropertiesByCriteria(string xmlFile, Func<XElement, bool> criteria)
        {
            bool ret = true;

            if (!File.Exists(xmlFile))
            {
                return true;
            }

            this.ReaderWriterLock(xmlFile).EnterWriteLock();

            try
            {
                XDocument xmldoc = Helper.LoadSafely(xmlFile);
                // The predicate runs while the write lock is held. An exception from it is caught
                // below and leaves the file unsaved.
                xmldoc.Descendants(ElementNode).Where(p => criteria(p)).Remove();

                Helper.SaveSafetly(xmldoc, xmlFile);
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
                ret = false;
            }
            finally
            {
                this.ReaderWriterLock(xmlFile).ExitWriteLock();
            }

            return ret;
        }

        /// <summary>
        /// Updates the record, or inserts it when no match is found. A missing file goes straight
        /// to InsertObjectProperties with disableLock passed on, and no lock has been taken here
        /// yet.
        /// </summary>
        public bool UpdateObjectProperties(string xmlFile, ObjectProperties properties, bool disableLock)
        {
            bool ret = true;

            if (!File.Exists(xmlFile))
            {
                return InsertObjectProperties(xmlFile, properties, disableLock);
            }

            if (!disableLock)
                this.ReaderWriterLock(xmlFile).EnterWriteLock();

            try
            {
                XDocument xmldoc = Helper.LoadSafely(xmlFile);

                IEnumerable<XElement> items;

                // Uses the same key precedence as DeleteObjectProperties: UId case-insensitively,
                // then a positive GlobalId, then GlobalHash.
                if (!string.IsNullOrEmpty(properties.UId))
                    items = xmldoc.Descendants(ElementNode).Where(p => string.Compare(GetValue<string>(p, ElementUId), properties.UId, true) == 0);
                else if (properties.GlobalId > 0)
                    items = xmldoc.Descendants(ElementNode).Where(p => GetValue<long>(p, ElementGId) == properties.GlobalId);
                else
                    items = xmldoc.Descendants(ElementNode).Where(p => GetValue<string>(p, ElementGHash) == properties.GlobalHash);

                // items is a lazy query. Count() runs it once here, and the foreach below runs it
                // again over the same unchanged document.
                if (items.Count() == 0)
                {
                    // When nothing matches, a full Prop element is built and given to
                    // InsertObject. The document loaded above is not saved on this branch.
                    XElement node = new XElement(ElementNode,
                                                 new XElement(ElementUId, properties.UId),
                                                 new XElement(ElementGId, properties.GlobalId),
                                                 new XElement(ElementGHash, properties.GlobalHash),
                                                 new XElement(ElementName, properties.Name),
                                                 new XElement(ElementPath, properties.Path),
                                                 new XElement(ElementSize, properties.Size),
                                                 new XElement(ElementIsFolder, properties.IsFolder),
                                                 new XElement(ElementBlobId, properties.BlobId),
                                                 new XElement(ElementStateId, properties.StateId),
                                                 new XElement(ElementRevision, properties.Revision),
                                                 new XElement(ElementMD5, properties.MD5),
                                                 new XElement(ElementLastModifiedOn, properties.LastModifiedOn.Ticks),
                                                 new XElement(ElementGPId, properties.GlobalPId),
                                                 new XElement(ElementGPHash, properties.GlobalPHash),
                                                 new XElement(ElementIsShared, properties.IsSharedViaSharelink)
                            );

                    InsertObject(xmlFile, node);
                }
                else
                {
                    // Every matching element is rewritten, so duplicates sharing a key all receive
                    // the same values.
                    foreach (XElement item in items)
                    {
                        item.Element(ElementUId).Value = properties.UId;
                        item.Element(ElementGId).Value = properties.GlobalId.ToString();

                        // A stored GHash is replaced only when it is empty or the incoming hash is
                        // non-empty, so a known hash is never blanked. A stored "abc" with an
                        // incoming "" stays "abc", while an incoming "def" replaces it.
                        if (string.IsNullOrEmpty(item.Element(ElementGHash).Value) || !string.IsNullOrEmpty(properties.GlobalHash))
                        {
                            item.Element(ElementGHash).Value = properties.GlobalHash;
                        }

                        item.Element(ElementName).Value = properties.Name.ToString();
                        item.Element(ElementPath).Value = properties.Path.ToString();
                        item.Element(ElementSize).Value = properties.Size.ToString();
                        item.Element(ElementIsFolder).Value = properties.IsFolder.ToString();
                        item.Element(ElementBlobId).Value = properties.BlobId.ToString();
                        item.Element(ElementStateId).Value = properties.StateId.ToString();
                        item.Element(ElementRevision).Value = properties.Revision.ToString();
                        item.Element(ElementMD5).Value = properties.MD5;
                        item.Element(ElementLastModifiedOn).Value = properties.LastModifiedOn.Ticks.ToString();
                        item.Element(ElementGPId).Value = properties.GlobalPId.ToString();
                        item.Element(ElementGPHash).Value = properties.GlobalPHash.ToString();
                        item.Element(ElementIsShared).Value = properties.IsSharedViaSharelink.ToString();
                    }

                    Helper.SaveSafetly(xmldoc, xmlFile);
                }
            }
            catch (Exception ex)
            {
                // Both the exception and the record's PrettyPrint text are logged, the latter
                // passed as a delegate.
                ZeroPenaltyLogger.ZPError(_logger, ex);
                ZeroPenaltyLogger.ZPError(_logger, () => properties.PrettyPrint(0));
                ret = false;
            }
            finally
            {
                if (!disableLock)
                    this.ReaderWriterLock(xmlFile).ExitWriteLock();
            }


            return ret;
        }

        /// <summary>
        /// Creates the file with its comment and empty Props root when absent, then passes one new
        /// Prop element to InsertObject and returns that result. Unlike UpdateObjectProperties, it
        /// does not look for an existing record with the same key.
        /// </summary>
        public bool InsertObjectProperties(string xmlFile, ObjectProperties properties, bool disableLock)
        {
            bool ret = true;

            if (!disableLock)
                this.ReaderWriterLock(xmlFile).EnterWriteLock();

            try
            {
                // Checked under the write lock when locking is enabled, so two inserters cannot
                // both create the file with the second overwriting the first's record.
                if (!File.Exists(xmlFile))
                {
                    XDocument document = new XDocument(new XComment(ElementComment), new XElement(ElementRoot));
                    Helper.SaveSafetly(document, xmlFile);
                }

                // The child order differs from the update path, with SId before BId here. Update
                // finds children by name with Element, so this order does not affect it.
                XElement node = new XElement(ElementNode,
                                             new XElement(ElementUId, properties.UId),
                                             new XElement(ElementGId, properties.GlobalId),
                                             new XElement(ElementGHash, properties.GlobalHash),
                                             new XElement(ElementName, properties.Name),
                                             new XElement(ElementPath, properties.Path),
                                             new XElement(ElementSize, properties.Size),
                                             new XElement(ElementIsFolder, properties.IsFolder),
                                             new XElement(ElementStateId, properties.StateId),
                                             new XElement(ElementBlobId, properties.BlobId),
                                             new XElement(ElementRevision, properties.Revision),
                                             new XElement(ElementMD5, properties.MD5),
                                             new XElement(ElementLastModifiedOn, properties.LastModifiedOn.Ticks.ToString()),
                                             new XElement(ElementGPId, properties.GlobalPId),
                                             new XElement(ElementGPHash, properties.GlobalPHash),
                                             new XElement(ElementIsShared, properties.IsSharedViaSharelink)
                    );


                ret = InsertObject(xmlFile, node);
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
                ret = false;
            }
            finally
            {
                if (!disableLock)
                    this.ReaderWriterLock(xmlFile).ExitWriteLock();
            }

            return ret;
        }

        #endregion

    }

    /// <summary>
    /// Holds one static instance of each repository, created at type initialization. Every
    /// CreateOrGet call returns that same instance, so all callers share its locks.
    /// </summary>
    public static class RepositoryTableFactory
    {
        /// <summary>
        /// Because this instance is shared, its per-path lock dictionary coordinates access to a
        /// file across every caller that goes through the factory.
        /// </summary>
        private static ObjectPropertiesRepositoryTable _objectPropertiesRepsitoryTable = new ObjectPropertiesRepositoryTable();
        private static ScheduleTaskRepositoryTable _scheduleTaskRepositoryTable = new ScheduleTaskRepositoryTable();
        private static StatisticsTable _statisticsTable = new StatisticsTable();
        private static SyncStatusRepo _syncStatusRepo = new SyncStatusRepo();
        private static BehaviorSettingsRepo _behaviorSettingsRepo = new BehaviorSettingsRepo();

        public static IObjectPropertiesRepositoryTable CreateOrGetObjectRepositoryTable()
        {
            return _objectPropertiesRepsitoryTable;
        }

        public static IScheduleTaskRepositoryTable CreateOrGetScheduleTaskTable()
        {
            return _scheduleTaskRepositoryTable;
        }

        public static IStatisticsTable CreateOrGetStatisticsTable()
        {
            return _statisticsTable;
        }

        public static ISyncStatusRepo CreateOrGetSyncStatusRepo()
        {
            return _syncStatusRepo;
        }

        public static IBehaviorSettingsRepo CreateOrGetBehaviorSettingsRepo()
        {
            return _behaviorSettingsRepo;
        }
    }
}
