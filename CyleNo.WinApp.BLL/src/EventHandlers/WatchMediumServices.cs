using log4net;
using CyleNo.WinApp.BLL.Events;
using CyleNo.WinApp.BLL.Extensions;
using CyleNo.WinApp.BLL.Persistent;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;
using CyleNo.WinApp.BLL.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Timers;

namespace CyleNo.WinApp.BLL.EventHandlers
{
    /// <summary>
    /// A debounce entry keyed by its full path.
    /// </summary>
    public class Payload
    {
        int _hashCode;
        string _fullPath;

        public Payload(string name, string fullpath)
        {
            this.Name = name;
            this.FullPath = fullpath;
            this.LastUpdatedOn = DateTime.Now;
        }

        public DateTime LastUpdatedOn { get; set; }
        public string Name { get; set; }
        public string FullPath
        {
            get
            {
                return this._fullPath;
            }

            private set
            {
                this._fullPath = value;
                this._hashCode = this._fullPath.GetHashCode();
            }
        }

        public int HashCode
        {
            get
            {
                return this._hashCode;
            }
        }
    }

    /// <summary>
    /// this is for addressing the problem that OnChange event will be triggered so sensitive and simultaneously, that it will NOT 
    /// make any senses to make so many copy of exactly the same information. 
    /// Therefore, a hashtable based mechanism will be introduced to deal with the duplicated events.
    /// </summary>
    public class WatchMediumService
        : ServiceCenter<Payload>
    {
        private readonly ConcurrentDictionary<string, Payload> _typeSafeRep;
        private readonly System.Timers.Timer _timer;
        private readonly UserFileSystemContext _fileSystemContext;

        public WatchMediumService(UserFileSystemContext fileSystemContext)
            : base()
        {
            this._typeSafeRep = new ConcurrentDictionary<string, Payload>();
            this._rep = _typeSafeRep;
            // Checked every 30 seconds; an entry quiet for more than a minute is released, so an
            // entry waits between 60 and about 90 seconds.
            this._timer = new System.Timers.Timer(30 * 1000);
            this._fileSystemContext = fileSystemContext;
        }

        public override void Clear()
        {
            this._typeSafeRep.Clear();
        }

        /// <summary>
        /// A repeat event for a known path only refreshes its timestamp and does not add a new
        /// entry. Returns false only if TryAdd loses a race.
        /// </summary>
        public override bool Enqueue(Payload obj)
        {
            bool retVal = false;
            Payload known;

            // The check and the add are not atomic; if another thread adds the key in between,
            // TryAdd returns false.
            if (this._typeSafeRep.TryGetValue(obj.FullPath, out known))
            {
                // no need to do anything because the key has already existed
                known.LastUpdatedOn = obj.LastUpdatedOn;
                // about to update the time
                retVal = true;
            }
            else
            {
                retVal = this._typeSafeRep.TryAdd(obj.FullPath, obj);
            }

            return retVal;
        }

        public void Enqueue(string fullPath, string name)
        {
            this.Enqueue(new Payload(name, fullPath));
        }

        /// <summary>
        /// Each call attaches the Elapsed handler again, so calling this twice runs the handler
        /// twice per tick.
        /// </summary>
        public void StartSchedule()
        {
            // Set up timer,and enbale it
            this._timer.Enabled = true;
            //  Add handler method for Elapsed event
            this._timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
        }

        public void StopSchedule()
        {
            this._timer.Enabled = false;
            this._timer.Dispose();
        }
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DateTime now = DateTime.Now;
            // Need another List to avoid collection-change-while-iteration issue
            List<string> markedHashValues = new List<string>();
            // Popup the items whose time stamps are more than a minute old
            foreach (System.Collections.Generic.KeyValuePair<string, Payload> pair in this._typeSafeRep)
            {
                string key = pair.Key;
                Payload payload = pair.Value;
                // An entry is released only after a full minute with no further events.
                if (now - payload.LastUpdatedOn > new TimeSpan(0, 1, 0))
                {
                    markedHashValues.Add(key);
                }
            }

            // Must use a seperate list to bring in some deys to mitigate the collection-change-while-itration issue
            foreach (var keyToBeRemoved in markedHashValues)
            {
                Payload payload;
                // TryRemove guards against an entry that was already removed between the scan and
                // the removal.
                if (this._typeSafeRep.TryRemove(keyToBeRemoved, out payload))
                {
                    string filename = System.IO.Path.GetFileName(payload.Name);
                    bool isFolder = System.IO.Directory.Exists(payload.FullPath);

                    string relativePath = System.IO.Path.GetDirectoryName(payload.FullPath);

                    new ScheduleTask(
                        PropertyFactory.MakeLocallyModifiedItemProp(filename,
                              _fileSystemContext.GetRelativePathToUserRoot(relativePath), isFolder)
                        ).AddScheduleTask(this._fileSystemContext);
                    this._fileSystemContext.ProductNewTaskMessage();
                }
            }
        }
    }
}
