using log4net;
using CyleNo.WinApp.BLL.Extensions;
using CyleNo.WinApp.BLL.Persistent;
using CyleNo.WinApp.BLL.Policy;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;
using CyleNo.WinApp.BLL.Utilities;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Permissions;
using System.Timers;

namespace CyleNo.WinApp.BLL.EventHandlers
{
    /// <summary>
    /// Turns FileSystemWatcher events under the user root into scheduled sync tasks. Every handler
    /// catches and logs its exceptions, so one bad event cannot reach the watcher thread.
    /// </summary>
    public class LocalFileEventHandler
    {
        // Fields
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LocalFileEventHandler));
        private readonly UserFileSystemContext _fileSystemContext;
        private readonly UserSyncMetrics _syncMetrics;
        private readonly WatchMediumService _watchMediumService;

        private bool _hasBeenRegistered;

        // CAUTION: the brute force approach works well with small amount of directory, but has significant impact on efficiency
        // in the large scenrio with 2.2G+ source and 650K+ files.
        // This can be posted in the technical report as a case study. 

        private class MultiWatcher : IDisposable
        {
            private FileSystemWatcher fileSystemWatcher;
            public string Directory { get; set; }
            public string Filter { get; set; }

            /// <summary>
            /// invokeMethod is never used, and the watcher created here is never configured.
            /// </summary>
            public MultiWatcher(string directory, string filter, Delegate invokeMethod)
            {
                Directory = directory;
                Filter = filter;
                fileSystemWatcher = new FileSystemWatcher();
            }

            public void Dispose()
            {
                fileSystemWatcher.Dispose();
            }
        }

        public LocalFileEventHandler(UserFileSystemContext fileSystemContext, UserSyncMetrics syncMetrics)
        {
            this._fileSystemContext = fileSystemContext;
            this._syncMetrics = syncMetrics;
            this._watchMediumService = new WatchMediumService(_fileSystemContext);
            this._hasBeenRegistered = false;
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public void Register()
        {
            // Repeated calls are ignored until UnRegister resets the flag.
            if (this._hasBeenRegistered) return;

            watcher = new FileSystemWatcher();

            // Path is set before EnableRaisingEvents; an invalid path throws here.
            watcher.Path = this._fileSystemContext.UserCylenoRootFolder;

            /* Watch for changes in LastWrite times, and the renaming of files or directories;
               not LastAccess, since the client's own reads would raise Changed again. */
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
                                 | NotifyFilters.LastWrite;


            // Watch all files.
            watcher.Filter = "*";

            // Add event handlers.
            watcher.Changed += onChangedHandler = new FileSystemEventHandler(OnChanged);
            // The delegates are kept in fields so that UnRegister can detach the same instances.
            watcher.Created += onCreatedHandler = new FileSystemEventHandler(OnCreated);
            watcher.Deleted += onDeletedHandler = new FileSystemEventHandler(OnDeleted);
            watcher.Renamed += onRenamedHandler = new RenamedEventHandler(OnRenamed);

            watcher.IncludeSubdirectories = true;

            // Begin watching.
            watcher.EnableRaisingEvents = true;

            this._hasBeenRegistered = true;

            // The debounce timer is started after watching begins.
            this._watchMediumService.StartSchedule();
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public void UnRegister()
        {
            if (this.watcher != null)
            {
                watcher.EnableRaisingEvents = false;

                watcher.Changed -= onChangedHandler;
                watcher.Created -= onCreatedHandler;
                watcher.Renamed -= onRenamedHandler;
                watcher.Deleted -= onDeletedHandler;

                watcher.Dispose();
            }

            this.watcher = null;
            this._hasBeenRegistered = false;
            // StopSchedule disposes the timer, so calling Register again starts a disposed timer.
            this._watchMediumService.StopSchedule();
        }


        private FileSystemWatcher watcher;
        private FileSystemEventHandler onChangedHandler;
        private FileSystemEventHandler onCreatedHandler;
        private FileSystemEventHandler onDeletedHandler;
        private RenamedEventHandler onRenamedHandler;
        private DateTime lastRead = DateTime.MinValue;


        private void OnChanged(object source, FileSystemEventArgs e)
        {
            try
            {
                // We never care about this kind of patterns
                if (FilterHelper.IsMatchIgnoreFilePatterns(e.FullPath) != PatternMatchCategory.Failure)
                {
                    return;
                }

                bool isFolder = false;

                // detect if it is a folder
                if (Directory.Exists(e.FullPath))
                {
                    isFolder = true;
                    // Change events on folders are dropped here, so the isFolder branch below,
                    // which would feed the debounce queue, is never reached.
                    return;
                }
                // The above will take care of the top level folder

                var fi = new FileInfo(e.FullPath);
                // The file may already be gone by the time the event is handled.
                if (!fi.Exists)
                    return; // doesn't exist

                // it is a known minor issue in windows that every time a file is changed, twice changed events will be raised.

                if ((fi.Attributes & FileAttributes.System) == (FileAttributes.System))
                {
                    return;
                }

                // we need to debounce OnChanged event for it is too sensitive
                if (isFolder == true)
                {
                    this._watchMediumService.Enqueue(e.FullPath, e.Name);
                }
                else
                {
                    string filename = Path.GetFileName(e.Name);
                    string relativePath = Path.GetDirectoryName(e.FullPath);

                    var newTaskProp =
                        PropertyFactory.MakeLocallyModifiedItemProp(filename,
                                  _fileSystemContext.GetRelativePathToUserRoot(relativePath), isFolder);

                    // Freed-up (placeholder) files are not scheduled as modified.
                    if (newTaskProp.State == ObjectState.LocallyFreedup)
                        return;

                    new ScheduleTask(newTaskProp).AddScheduleTask(this._fileSystemContext);
                    this._fileSystemContext.ProductNewTaskMessage();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void OnCreated(object source, FileSystemEventArgs e)
        {
            try
            {
                // We never care about this kind of patterns
                if (FilterHelper.IsMatchIgnoreFilePatterns(e.FullPath) != PatternMatchCategory.Failure)
                {
                    return;
                }

                // A short-lived file may vanish before this handler runs.
                if (!File.Exists(e.FullPath) && !Directory.Exists(e.FullPath))
                {
                    // if fullPath points to nothing then it has already been deleted or whatever (would want to study the best solution)
                    return;
                }

                if ((File.GetAttributes(e.FullPath) & FileAttributes.System) == (FileAttributes.System))
                {
                    return;
                }

                // Checked after the existence tests, but the path could still vanish in between.
                bool isFolder = Directory.Exists(e.FullPath); ;
                string filename = Path.GetFileName(e.Name);
                string relativePath = Path.GetDirectoryName(e.FullPath);

                new ScheduleTask(
                    PropertyFactory.MakeLocallyAddedEventProp(
                          filename,
                          _fileSystemContext.GetRelativePathToUserRoot(relativePath), isFolder)
                    ).AddScheduleTask(_fileSystemContext);
                _fileSystemContext.ProductNewTaskMessage();

                // The counter is adjusted by +1 for every created item.
                this._syncMetrics.UpdateLocalCounterBy(!isFolder, 1);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void OnDeleted(object source, FileSystemEventArgs e)
        {
            // File.Exists(e.FullPath) will always return false

            try
            {
                // We never care about this kind of patterns
                if (FilterHelper.IsMatchIgnoreFilePatterns(e.FullPath) != PatternMatchCategory.Failure)
                {
                    return;
                }

                // The path no longer exists, so whether it was a file or a folder cannot be found;
                // it is always treated as a file.
                string filename = Path.GetFileName(e.Name);
                string relativePath = Path.GetDirectoryName(e.FullPath);

                string relPath = _fileSystemContext.GetRelativePathToUserRoot(relativePath);

                new ScheduleTask(
                    PropertyFactory.MakeLocallyDeletedItemProp(filename, relPath, false)
                    ).AddScheduleTask(_fileSystemContext);
                _fileSystemContext.ProductNewTaskMessage();

                // The counter is always decremented as a file, even for folders.
                this._syncMetrics.UpdateLocalCounterBy(true /* NOT system code file */, -1);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void OnRenamed(object source, RenamedEventArgs e)
        {
            try
            {
                // We never care about this kind of patterns
                if (FilterHelper.IsMatchIgnoreFilePatterns(e.FullPath) != PatternMatchCategory.Failure)
                {
                    return;
                }

                if (!File.Exists(e.FullPath) && !Directory.Exists(e.FullPath))
                {
                    // if fullPath points to nothing then it has already been deleted or whatever (should study the best solution)
                    return;
                }

                if ((File.GetAttributes(e.FullPath) & FileAttributes.System) == (FileAttributes.System))
                {
                    return;
                }

                // The old name is classified to handle save-by-rename: renaming from an CyleNo
                // temp name is ignored, and renaming from another temp name is treated as a
                // modification.
                PatternMatchCategory info = FilterHelper.IsMatchIgnoreFilePatterns(e.OldFullPath);

                // Renames from temporary names are not treated as user renames.
                if (info == PatternMatchCategory.CyleNoTemporary)
                {
                    return;
                }

                // ugly but will work
                string relativePath = Path.GetDirectoryName(e.FullPath);
                string relPath = _fileSystemContext.GetRelativePathToUserRoot(relativePath);
                string oldName = Path.GetFileName(e.OldFullPath);
                string newName = Path.GetFileName(e.FullPath);

                bool isFolder;
                isFolder = Directory.Exists(e.FullPath);

                var newTaskProp = info == PatternMatchCategory.OtherTemporary ?
                PropertyFactory.MakeLocallyModifiedItemProp(newName, relPath, isFolder) :
                PropertyFactory.MakeLocallyRenamedItemProp(newName, oldName, relPath, isFolder);

                new ScheduleTask(newTaskProp).AddScheduleTask(_fileSystemContext);
                _fileSystemContext.ProductNewTaskMessage();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

    }
}
