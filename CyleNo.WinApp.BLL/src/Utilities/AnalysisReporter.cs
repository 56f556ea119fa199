/*
 * Collects timing fields for one operation per pid and writes them as a single semicolon-separated
 * line to the analysis logger. A caller runs Create, then Print for each field, then Flush, which
 * removes the record; records live in a static concurrent map shared by all threads.
 */
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CyleNo.WinApp.BLL.Utilities
{
    public static class AnalysisReporter
    {
        public enum Column
        {
            PId = 0,
            Action,
            StartTime,
            EndTime,
            IsFolder,
            Path,
            Name,
            TransferStartTime,
            TransferEndTime,
            EncodeStartTime,
            EncodeEndTime
        }

        private static ConcurrentDictionary<string, Dictionary<Column, string>> _rep = new ConcurrentDictionary<string, Dictionary<Column, string>>();
        
        private static ILog _logger = LogManager.GetLogger("CyleNo.WinApp.Analysis");
     
        /// <summary>
        /// Calling Create on an existing pid replaces its record with an empty one, discarding
        /// fields already printed.
        /// </summary>
        public static void Create(string pid)
        {
            if (_rep.ContainsKey(pid))
                _rep[pid] = new Dictionary<Column, string>();
            else
                _rep.TryAdd(pid, new Dictionary<Column, string>());
        }

        public static void Print(string pid, Column key, string value)
        {
            Dictionary<Column, string> record = null;
            // Unknown pids are ignored; Dictionary.Add throws ArgumentException when the same
            // column is printed twice for one pid.
            if(_rep.TryGetValue(pid,  out record))
                record.Add(key, value);            
        }

        public static void Flush(string pid)
        {
            string log = string.Empty;
            log += pid + ";";

            Dictionary<Column, string> record = null;

            List<Column> valuableColumns = new List<Column>()
            {
                Column.Action,
                Column.IsFolder,
                Column.Path,
                Column.Name,
                Column.StartTime,
                Column.EndTime,
                Column.TransferStartTime,
                Column.TransferEndTime,
                Column.EncodeStartTime,
                Column.EncodeEndTime
            };

            if (_rep.TryRemove(pid, out record))
            {                
                // Columns follow this list's order, not the enum's, and an absent column leaves an
                // empty field: for pid 7 with only Action "Upload" the line is 7;Upload followed
                // by ten semicolons, and an unknown pid logs just 7;.
                foreach(Column column in valuableColumns)
                {
                    if (record.ContainsKey(column))
                        log += record[column];
                    log += ";";
                }
            }

            _logger.Info(log);
        }
    }
}
