/*
 * Defines sync activity codes and SyncActivity, an ObjectProperties record shown in the UI. An
 * activity code is an action in the low bits plus an outcome in the high bits. LastSyncActivity
 * reads and writes that code through the inherited StateId and raises PropertyChanged when it
 * changes. ActivityFinderFunc lets callers find the latest entry for the same item in a sequence.
 * Load rebuilds an activity from stored fields and always attaches that finder.
 */
using System.ComponentModel;
using System.Drawing;
using CyleNo.WinApp.BLL.Extensions;
using CyleNo.WinApp.BLL.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using CyleNo.WinApp.BLL.Users;
using CyleNo.WinApp.BLL.Persistent;
using System.Collections.Concurrent;
using log4net;
using CyleNo.WinApp.BLL.Utilities;

namespace CyleNo.WinApp.BLL.Events
{
    /// <summary>
    /// The low action values are the same numbers as ObjectState, for example LocallyDeleted 0xE =
    /// 14 and RemotelyAdded 0x400 = 1024.
    /// </summary>
    public enum SyncActivityEnum : int
    {
        #region Flags for the End with Succeed State
        Undefined = 0x000,
        //the default state, in sync with the server side in meaning

        Normal = 0x001,
        // Normal state, this is usually added as a placeholder 
        // for every document

        Failure = 0x10000,
        /// <summary>
        /// Resolved (0x30000) and Ok (0x50000) both contain the 0x10000 bit of Failure, so the
        /// outcome must be found by comparing whole values, not by testing that bit.
        /// </summary>
        Resolved = 0x30000,
        Ok = 0x50000,

        LocallyModified = 0x2,
        /// <summary>
        /// Action plus outcome, for example 0x2 + 0x10000 = 0x10002; LocallyModifiedEndWithOk is
        /// 0x50002.
        /// </summary>
        LocallyModifiedEndWithFailure = LocallyModified + Failure,
        LocallyModifiedEndWithResolved = LocallyModified + Resolved,
        LocallyModifiedEndWithOk = LocallyModified + Ok,

        LocallyRenamed = 0x4,
        LocallyRenamedEndWithFailure = LocallyRenamed + Failure,
        LocallyRenamedEndWithResolved = LocallyRenamed + Resolved,
        LocallyRenamedEndWithOk = LocallyRenamed + Ok,

        LocallyAdded = 0x6,
        LocallyAddedEndWithFailure = LocallyAdded + Failure,
        LocallyAddedEndWithResolved = LocallyAdded + Resolved,
        LocallyAddedEndWithOk = LocallyAdded + Ok,

        LocallyDeleted = 0xE,
        LocallyDeletedEndWithFailure = LocallyDeleted + Failure,
        LocallyDeletedEndWithResolved = LocallyDeleted + Resolved,
        LocallyDeletedEndWithOk = LocallyDeleted + Ok,


        RemotelyAdded = 0x0400,
        RemotelyAddedEndWithFailure = RemotelyAdded + Failure,
        RemotelyAddedEndWithResolved = RemotelyAdded + Resolved,
        RemotelyAddedEndWithOk = RemotelyAdded + Ok,

        RemotelyDeleted = 0x0800,
        RemotelyDeletedEndWithFailure = RemotelyDeleted + Failure,
        RemotelyDeletedEndWithResolved = RemotelyDeleted + Resolved,
        RemotelyDeletedEndWithOk = RemotelyDeleted + Ok,
        #endregion
    }

    public class SyncActivity
        : ObjectProperties, INotifyPropertyChanged
    {

        public Tuple<string, string> CloneImageFromSource2Target { get; set; }

        public Func<IEnumerable<SyncActivity>, SyncActivity, SyncActivity> ActivityFinderFunc { get; set; }

        public ObjectState State { private get; set; }

        public SyncActivityEnum LastSyncActivity
        {
            get
            {
                return (SyncActivityEnum)this.StateId;
            }
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same code twice
                // notifies once.
                if (value != (SyncActivityEnum)this.StateId)
                {
                    this.StateId = (int)value;
                    this.NotifyPropertyChanged("LastSyncActivity");
                }
            }
        }

        private double _progressPercentage;

        public void SetProgressPercentage(double v)
        {
            this._progressPercentage = v;
        }
        /// <summary>
        /// Text for display: 0.42 gives "42%", and anything above 0.95, such as 0.96, is shown as
        /// "100%".
        /// </summary>
        public string ProgressPercentage
        {
            get
            {
                double v = this._progressPercentage;
                if (this._progressPercentage > 0.95)
                {
                    v = 1.0;
                }

                return string.Format("{0}", v.ToString("0%"));
            }
        }

        /// <summary>
        /// Used by Load, which fills the fields through init afterwards.
        /// </summary>
        protected SyncActivity(string uid)
            : base(uid)
        {
        }


        public SyncActivity(string uid, string name, string fullPath, bool isFolder, long size, SyncActivityEnum activity, bool useDefaultFinder, bool isSharedViaSharelink)
            : base(uid)
        {
            this.Name = name;
            this.Path = fullPath;
            this.IsFolder = isFolder;
            this.Size = size;
            this.IsSharedViaSharelink = isSharedViaSharelink;

            // Set in the constructor, before any handler can subscribe, so no PropertyChanged
            // reaches anyone here.
            this.LastSyncActivity = activity;
            this.LastModifiedOn = DateTime.Now;

            // Without the default finder, ActivityFinderFunc stays null.
            if (useDefaultFinder)
            {
                this.ActivityFinderFunc =
                    (x, y) =>
                    {
                        // Searching the reversed sequence returns the last item with the same UId,
                        // or null. For example, in [a(u1), b(u2), c(u1)] with y.UId u1, c is
                        // returned.
                        x = x.Reverse();
                        foreach (var item in x)
                        {
                            if (item.UId == y.UId)
                            {
                                return item;
                            }
                        }

                        return null;
                    };
            }
        }

        // This version is especialled to be called in UpgradePreviousVersionIssues()
        public SyncActivity(string uid, string oldName, string newName, string fullPath, bool isFolder, long size, SyncActivityEnum activity, bool useDefaultFinder, bool isSharedViaSharelink)
            : this(uid, newName, fullPath, isFolder, size, activity, useDefaultFinder, isSharedViaSharelink)
        {
            // The old name is kept in GlobalHash.
            this.GlobalHash = oldName;
        }

        public static SyncActivity Load(string uid, long gId, string gHash, long parentGId, string parentGHash,
            string name, string relativePath,
            long size, bool isFolder, string blobId, string md5, DateTime lastModified, int stateId, long revisionId, bool isSharedViaSharelink)
        {
            SyncActivity retVal = new SyncActivity(uid);
            retVal.init(gId, gHash, parentGId, parentGHash, name, relativePath,
                size, isFolder, blobId, md5, lastModified, stateId, revisionId, isSharedViaSharelink);

            // Same last-match-by-UId search as the constructor's default finder.
            retVal.ActivityFinderFunc =
                   (x, y) =>
                   {
                       x = x.Reverse();
                       foreach (var item in x)
                       {
                           if (item.UId == y.UId)
                           {
                               return item;
                           }
                       }

                       return null;
                   };
            return retVal;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        public void SetSize(long size)
        {
            this.Size = size;
        }
    }
}
