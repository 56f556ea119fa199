/*
 * Stores scheduled tasks as Task elements under a Tasks root in an XML file, and reads, inserts,
 * updates, deletes and merges them. Each public method takes the file path on every call. All
 * methods except MoveScheduleTasks run inside one per-instance ReaderWriterLockSlim: reads share
 * it, and writes hold it alone while they load the whole file, change it in memory and save it
 * back. Errors are logged through ZeroPenaltyLogger and become an empty result or false rather
 * than being thrown. Field values are written as text and parsed back through
 * XMLAccessor.GetValue, which yields defaults for missing or unparsable values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using log4net;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Utilities;

namespace CyleNo.WinApp.BLL.Persistent
{
    internal class ScheduleTaskRepositoryTable : XMLAccessor, IScheduleTaskRepositoryTable, IDisposable
    {
        // Logger
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ScheduleTaskRepositoryTable));

        /// <summary>
        /// Returned when the file is missing or reading fails. Every such caller receives this same
        /// object, so it must stay empty.
        /// </summary>
        private static IEnumerable<ScheduleTask> _emptyTaskList = new List<ScheduleTask>();

        /// <summary>
        /// Used only by MoveScheduleTasks. A DTD in the file makes loading throw an XmlException,
        /// and no external resources are resolved.
        /// </summary>
        private static readonly XmlReaderSettings _safeReaderSettings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null
        };

        /// <summary>
        /// Written as an XML comment at the top of each newly created file.
        /// </summary>
        private const string ElementComment = "CyleNo generated schedule tasks; Do NOT touch it."; // Comment
        /// <summary>
        /// These names are the file format. Renaming any of them leaves existing files unreadable,
        /// because GetValue then returns defaults for the elements it cannot find.
        /// </summary>
        private const string ElementRoot = "Tasks";
        private const string ElementNode = "Task";
        private const string ElementUId = "UId";
        private const string ElementPropertyUId = "PUId";
        private const string ElementTaskStateId = "SId";
        private const string ElementAttemptTimesId = "Tried";
        private const string ElementErrorCodeId = "Error";
        /// <summary>
        /// CreatedOn is stored as DateTime.Ticks text so that it round-trips exactly: the same tick
        /// count is written and read back.
        /// </summary>
        private const string ElementTaskCreatedOn = "CreatedOn";

        /// <summary>
        /// Serialises file access only among callers of this instance; two instances using one file
        /// do not exclude each other. The default no-recursion policy means a method must not call
        /// another locking method while it holds the lock.
        /// </summary>
        private readonly ReaderWriterLockSlim readerWriterLock;

        internal ScheduleTaskRepositoryTable()
        {
            readerWriterLock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Get schedule tasks from the xml file.
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <param name="max">maximum number of tasks we want.</param>
        /// <returns></returns>
        public IEnumerable<ScheduleTask> LoadScheduleTask(string xmlFile, int? max = null)
        {
            // Stays the shared empty list if reading throws, because tasks is reassigned only
            // after ToList completes.
            IEnumerable<ScheduleTask> tasks = _emptyTaskList;
            if (!File.Exists(xmlFile))
            {
                return tasks;
            }

            readerWriterLock.EnterReadLock();
            try
            {
                var nodesFromXml = Helper.LoadSafely(xmlFile).Descendants(ElementNode);
                if (max != null)
                {
                    // With max at 0 or less, Take yields no tasks. The first-N document order used
                    // here is the same one DeleteScheduleTask(xmlFile, max) removes.
                    nodesFromXml = nodesFromXml.Take((int)max);
                }
                // ToList runs the parsing now, so conversion work and any exception happen inside
                // this try block and under the read lock, not later when the caller enumerates.
                tasks =
                    nodesFromXml
                        .Select(p =>
                        {
                            var UId = GetValue<string>(p, ElementUId);
                            var PUId = GetValue<string>(p, ElementPropertyUId);
                            var StateId = GetValue<int>(p, ElementTaskStateId);
                            var Attempts = GetValue<int>(p, ElementAttemptTimesId);
                            // A missing or unparsable CreatedOn gives 0 ticks, which is
                            // DateTime.MinValue.
                            var CreatedOn = new DateTime(GetValue<Int64>(p, ElementTaskCreatedOn));
                            var LastError = GetValue<int>(p, ElementErrorCodeId);

                            return ScheduleTask.Load(
                                UId,
                                PUId,
                                StateId,
                                Attempts,
                                CreatedOn,
                                LastError
                                );
                        })
                        .ToList();
            }
            catch (Exception ex)
            {
                // Logged, not rethrown; the caller sees an empty list.
                ZeroPenaltyLogger.ZPError(_logger, ex);
            }
            finally
            {
                readerWriterLock.ExitReadLock();
            }

            return tasks;
        }

        /// <summary>
        /// Delete a specific schedule task bu the task instance.
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <param name="task"></param>
        /// <returns></returns>
        public bool DeleteScheduleTask(string xmlFile, ScheduleTask task)
        {
            var succeed = true;
            if (!File.Exists(xmlFile))
            {
                // A missing file reports false; the task is not treated as already gone.
                return false;
            }

            readerWriterLock.EnterWriteLock();
            try
            {
                var xmlDoc = Helper.LoadSafely(xmlFile);
                // Every element with the task's UId is removed, so duplicates go together. When
                // none matches, the file is saved unchanged and true is still returned.
                xmlDoc.Descendants(ElementNode)
                    .Where(p => GetValue<string>(p, ElementUId) == task.UId)
                    .Remove();

                Helper.SaveSafetly(xmlDoc, xmlFile);
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
                succeed = false;
            }
            finally
            {
                readerWriterLock.ExitWriteLock();
            }

            return succeed;
        }

        /// <summary>
        /// Removes the first max Task elements in document order. These are the ones
        /// LoadScheduleTask(xmlFile, max) returned, provided nothing was written in between. A max
        /// larger than the count removes all elements; 0 or less removes none.
        /// </summary>
        public bool DeleteScheduleTask(string xmlFile, int max)
        {
            var succeed = true;

            if (!File.Exists(xmlFile))
            {
                return false;
            }

            readerWriterLock.EnterWriteLock();

            try
            {
                var xmlDoc = Helper.LoadSafely(xmlFile);
                xmlDoc.Descendants(ElementNode)
                    .Take(max).Remove();

                Helper.SaveSafetly(xmlDoc, xmlFile);
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
                succeed = false;
            }
            finally
            {
                readerWriterLock.ExitWriteLock();
            }

            return succeed;
        }

        /// <summary>
        /// Update schedule task's attempts times and last error code.
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <param name="task"></param>
        /// <returns></returns>
        public bool UpdateScheduleTask(string xmlFile, ScheduleTask task)
        {
            var succeed = true;
            if (!File.Exists(xmlFile))
            {
                // Called before the write lock is entered. InsertScheduleTask takes the lock
                // itself, and entering it again while it is held would throw
                // LockRecursionException.
                return InsertScheduleTask(xmlFile, task);
            }

            readerWriterLock.EnterWriteLock();
            try
            {
                var xmlDoc = Helper.LoadSafely(xmlFile);
                // Only Tried and Error are rewritten; UId, PUId, SId and CreatedOn keep their
                // stored values. If a matching element lacks either child, Element returns null
                // and the resulting exception makes the method return false.
                foreach (var foundTaskElement in xmlDoc.Descendants(ElementNode).Where(p => GetValue<string>(p, ElementUId) == task.UId))
                {
                    foundTaskElement.Element(ElementAttemptTimesId).Value = task.Attempts.ToString();
                    foundTaskElement.Element(ElementErrorCodeId).Value = task.LastErrorCode.ToString();
                }

                // Saved even when no element matched, and the result is then still true.
                Helper.SaveSafetly(xmlDoc, xmlFile);
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
                succeed = false;
            }
            finally
            {
                readerWriterLock.ExitWriteLock();
            }

            return succeed;
        }

        /// <summary>
        /// Insert a schedule task.
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <param name="task"></param>
        /// <returns></returns>
        public bool InsertScheduleTask(string xmlFile, ScheduleTask task)
        {
            var succeed = true;

            readerWriterLock.EnterWriteLock();
            try
            {
                // A missing file is first created with the comment and an empty Tasks root, so
                // InsertObject has a root to append to.
                if (!File.Exists(xmlFile))
                {
                    Helper.SaveSafetly(new XDocument(
                        new XComment(ElementComment),
                        new XElement(ElementRoot)
                        ), xmlFile);
                }

                var elementTask = new XElement(ElementNode,
                                  new XElement(ElementUId, task.UId),
                                  new XElement(ElementPropertyUId, task.PropertyUId),
                                  new XElement(ElementTaskStateId, task.StateId),
                                  new XElement(ElementAttemptTimesId, task.Attempts),
                                  new XElement(ElementErrorCodeId, task.LastErrorCode),
                                  new XElement(ElementTaskCreatedOn, task.CreatedOn.Ticks.ToString())
                    );

                // InsertObject reloads the file, appends the element and saves again, all under
                // this write lock.
                succeed = InsertObject(xmlFile, elementTask);
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
                succeed = false;
            }
            finally
            {
                readerWriterLock.ExitWriteLock();
            }

            return succeed;
        }

        /// <summary>
        /// Appends all tasks with one load and one save, so a batch costs a single file rewrite. An
        /// empty sequence still creates the file if needed and returns true.
        /// </summary>
        public bool InsertScheduleTask(string xmlFile, IEnumerable<ScheduleTask> tasks)
        {
            var succeed = true;

            readerWriterLock.EnterWriteLock();
            try
            {
                if (!File.Exists(xmlFile))
                {
                    Helper.SaveSafetly(new XDocument(
                        new XComment(ElementComment),
                        new XElement(ElementRoot)
                        ), xmlFile);
                }

                var xmlDoc = Helper.LoadSafely(xmlFile);

                foreach (var task in tasks)
                {
                    var elementTask = new XElement(ElementNode,
                                  new XElement(ElementUId, task.UId),
                                  new XElement(ElementPropertyUId, task.PropertyUId),
                                  new XElement(ElementTaskStateId, task.StateId),
                                  new XElement(ElementAttemptTimesId, task.Attempts),
                                  new XElement(ElementErrorCodeId, task.LastErrorCode),
                                  new XElement(ElementTaskCreatedOn, task.CreatedOn.Ticks.ToString())
                        );

                    xmlDoc.Root.Add(elementTask);
                }

                Helper.SaveSafetly(xmlDoc, xmlFile);
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
                succeed = false;
            }
            finally
            {
                readerWriterLock.ExitWriteLock();
            }

            return succeed;
        }

        /// <summary>
        /// Move schedule tasks from a source xml file to a destination xml file.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        public void MoveScheduleTasks(string src, string dst)
        {
            // Takes no lock, so it is not coordinated with the other methods of this instance.
            // Failures are only logged, never reported to the caller.
            try
            {
                // Save the conflict tasks in case the user want to re-do all of them.
                if (File.Exists(src))
                {
                    if (!File.Exists(dst))
                    {
                        // When dst does not exist, the file is simply renamed and its content and
                        // comment stay as they are.
                        File.Move(src, dst);
                    }
                    else
                    {
                        XDocument dstDoc;
                        using (var reader = XmlReader.Create(dst, _safeReaderSettings))
                        {
                            dstDoc = XDocument.Load(reader);
                        }
                        XDocument srcDoc;
                        using (var reader = XmlReader.Create(src, _safeReaderSettings))
                        {
                            srcDoc = XDocument.Load(reader);
                        }

                        // Only src's Task elements are appended; dst keeps its own root and
                        // comment. src is deleted only after dst is saved, so a failure before
                        // that point leaves src in place.
                        dstDoc.Root.Add(srcDoc.Descendants(ElementNode));
                        dstDoc.Save(dst);

                        File.Delete(src);
                    }
                }
            }
            catch (Exception ex)
            {
                ZeroPenaltyLogger.ZPError(_logger, ex);
            }
        }

        public void Dispose()
        {
            // After this, every method that locks throws ObjectDisposedException from the lock.
            readerWriterLock.Dispose();
        }
    }
}
