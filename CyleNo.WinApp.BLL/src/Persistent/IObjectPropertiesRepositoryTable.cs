using System.Collections.Concurrent;
using System.Collections.Generic;
using log4net;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Utilities;
using System;
using System.Linq;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Threading;

namespace CyleNo.WinApp.BLL.Persistent
{
    /// <summary>
    /// Reads and writes ObjectProperties records in XML files. Implementations take a lock per file
    /// path unless disableLock is true.
    /// </summary>
    public interface IObjectPropertiesRepositoryTable
    {
        /// <summary>
        /// Load a collection of ObjectProperties records from the specified file
        /// If there is no file available or if the file is corrupted, all records would be removed
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <returns></returns>
        IEnumerable<T> LoadObjectProperties<T>(string xmlFile, bool disableLock = false) where T : ObjectProperties;

        /// <summary>
        /// Delete the entry that binds to the pass-in ObjectProperties instance 
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <param name="properties"></param>
        /// <returns>Return false when deletion fails somehow.</returns>
        bool DeleteObjectProperties(string xmlFile, ObjectProperties properties, bool disableLock = false);

        /// <summary>
        /// Removes every XElement record for which criteria returns true.
        /// </summary>
        bool DeleteObjectPropertiesByCriteria(string xmlFile, Func<XElement, bool> criteria);

        /// <summary>
        /// Update the entry that the binds to the pass-in ObjectProperties instance
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <param name="properties"></param>
        /// <returns>Return false when inserting fails for whatever reason.</returns>
        bool UpdateObjectProperties(string xmlFile, ObjectProperties properties, bool disableLock = false);

        /// <summary>
        /// Insert the entry that the binds to the pass-in ObjectProperties instance
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <param name="properties"></param>
        /// <returns>Return false when inserting fails for whatever reason.</returns>
        bool InsertObjectProperties(string xmlFile, ObjectProperties properties, bool disableLock = false);

        /// <summary>
        /// Returns the lock shared by all operations on the given key.
        /// </summary>
        ReaderWriterLockSlim ReaderWriterLock(string key);
    }
}
