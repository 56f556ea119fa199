/*
 * Derives and prepares one user's on-disk layout and holds that user's group list. Build computes
 * every path from the user profile folder and the given user id, and EnsureDirectriesExist then
 * creates the folders and runs cleanup, so Build must come first. The group list starts null and
 * is filled from outside, after which groups can be added, removed or compared against a fresh
 * server list. LoadTaskEvent, when assigned, lets ProductNewTaskMessage wake whichever thread
 * waits on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;

using CyleNo.SDK.Interfaces.Models;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Utilities;

using CyleNo.WinApp.BLL.Users;


namespace CyleNo.WinApp.BLL.Users
{
    public class UserFileSystemContext
    {
        internal UserFileSystemContext()
        {
            PathLookupTable = new FilePathLookupTable();
        }

        public UserFileSystemContext Build(string userId)
        {
            
            var userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            UserFileSystemLocation = WellDefPath.GetStaticFullPath(userProfilePath, userId);
            UserCylenoRootFolder = WellDefPath.GetStaticFullPath(UserFileSystemLocation, Configurations.Instance.UserFileSystemRootName);
            UserMetaRoot = WellDefPath.GetStaticFullPath(UserFileSystemLocation, Configurations.Instance.UserMetaFileSystemRootName);
            UserTaskMetaFullPath = WellDefPath.GetStaticFullPath(UserMetaRoot, Configurations.Instance.UserTaskMetaFolderName);
            UserCommitMetaFullPath = WellDefPath.GetStaticFullPath(UserMetaRoot, Configurations.Instance.UserCommitMetaFolderName);
            UserTrashMetaFullPath = WellDefPath.GetStaticFullPath(UserMetaRoot, Configurations.Instance.UserTrashMetaFolderName);
            // The trash metadata file takes its name from UserCommitMetaFileName and is placed
            // inside the trash folder.
            UserTrashMetaFileFullPath = WellDefPath.GetStaticFullPath(UserTrashMetaFullPath, Configurations.Instance.UserCommitMetaFileName);
            UserPendingTaskFileFullPath = WellDefPath.GetStaticFullPath(UserTaskMetaFullPath, Configurations.Instance.UserPendingTaskFileName);
            WorkingTaskFileFullPath = WellDefPath.GetStaticFullPath(UserTaskMetaFullPath, Configurations.Instance.UserWorkingTaskFileName);
            UserLocalTaskPropertiesFileFullPath = WellDefPath.GetStaticFullPath(UserTaskMetaFullPath, Configurations.Instance.UserLocalTaskPropertiesFileName);
            UserRemoteTaskPropertiesFileFullPath = WellDefPath.GetStaticFullPath(UserTaskMetaFullPath, Configurations.Instance.UserRemoteTaskPropertiesFileName);
            UserActivityFileFullPath = WellDefPath.GetStaticFullPath(UserTaskMetaFullPath, Configurations.Instance.UserActivityMetaFileName);
            UserStatisticsFileFullPath = WellDefPath.GetStaticFullPath(UserTaskMetaFullPath, Configurations.Instance.UserStatisticsFileName);
            UserSyncStatusFullPath = WellDefPath.GetStaticFullPath(UserMetaRoot, Configurations.Instance.UserSyncStatusFileName);

            UserBehaviorSettingsFullPath = WellDefPath.GetStaticFullPath(UserMetaRoot, Configurations.Instance.UserBehaviorSettingsFileName);

            return this;
        }

        /// <summary>
        /// Null until assigned, so the add, remove and difference methods below need it set first.
        /// </summary>
        public List<GroupMetadata> GroupMetadata { get; set; }

        public void AddGroupMetaData(GroupMetadata newGroupMeta)
        {
            GroupMetadata.Add(newGroupMeta);
        }

        public void RemoveGroupMetaData(int id)
        {
            // When no group has the id, FirstOrDefault gives null and List.Remove finds nothing to
            // remove; if Ids repeat, only the first match is removed.
            GroupMetadata.Remove(GroupMetadata.Where(x => x.Id == id).FirstOrDefault());
        }

       /// <summary>
       /// Returns (added, deleted) matched by Id: for example, stored Ids {1,2} and server Ids
       /// {2,3} give added {3} and deleted {1}. Both results are deferred Except queries over the
       /// current GroupMetadata list, so they are computed when enumerated and reflect the list at
       /// that moment, and each enumeration maps the models again.
       /// </summary>
       public Tuple<IEnumerable<GroupMetadata>, IEnumerable<GroupMetadata>> GetGroupDifference(IEnumerable<GroupModel> newGroupModels)
       {
           var oldGroupMetadata = GroupMetadata;
           var newGroupMetadatas = newGroupModels.Select(x => Repository.GroupMetadata.MapFromGroupModel(x));

           var adddedGroups = newGroupMetadatas.Except(oldGroupMetadata, new GroupMetadata());
           var deletedGroups = oldGroupMetadata.Except(newGroupMetadatas, new GroupMetadata());
           return new Tuple<IEnumerable<GroupMetadata>, IEnumerable<GroupMetadata>>(adddedGroups, deletedGroups);
       }

        /// <summary>
        /// Deletes the trash, task and commit metadata folders; the metadata root and the sync
        /// status and behavior settings files in it are not passed to the helper.
        /// </summary>
        private void ResetMetadata()
        {
            Helper.DeleteFolderRecursively(UserTrashMetaFullPath);
            Helper.DeleteFolderRecursively(UserTaskMetaFullPath);
            Helper.DeleteFolderRecursively(UserCommitMetaFullPath);
        }

        private void CleanTmpData()
        {
            Helper.DeleteTmpRecursively(UserCylenoRootFolder);
            Helper.DeleteFolderRecursively(UserTrashMetaFullPath);
            Helper.DeleteFolderOnEmptyRecursively(UserCommitMetaFullPath);
        }

        /// <summary>
        /// If the metadata root is missing while the sync root exists and holds any file or folder,
        /// the sync root is moved aside to its own path plus a random number (for example "X"
        /// becomes "X812345"). The folders created next then start empty alongside fresh metadata.
        /// </summary>
        public void EnsureDirectriesExist()
        {
            if (!Directory.Exists(UserMetaRoot) && Directory.Exists(UserCylenoRootFolder))
            {
                if (Directory.GetFiles(UserCylenoRootFolder).Length != 0 || Directory.GetDirectories(UserCylenoRootFolder).Length != 0)
                {
                    var backupFolderName = UserCylenoRootFolder + new Random().Next();
                    Directory.Move(UserCylenoRootFolder, backupFolderName);
                }
            }

            // Creation runs before CleanTmpData, so the cleanup helpers are handed folders that
            // exist.
            CreateDirectories();
            CleanTmpData();
        }

        /// <summary>
        /// Each folder is created only if absent; Directory.CreateDirectory also builds any missing
        /// parent folders.
        /// </summary>
        private void CreateDirectories()
        {
            if (!Directory.Exists(UserFileSystemLocation))
            {
                Directory.CreateDirectory(UserFileSystemLocation);
            }

            if (!Directory.Exists(UserMetaRoot))
            {
                Directory.CreateDirectory(UserMetaRoot);
            }

            if (!Directory.Exists(UserTaskMetaFullPath))
            {
                Directory.CreateDirectory(UserTaskMetaFullPath);
            }

            if (!Directory.Exists(UserCommitMetaFullPath))
            {
                Directory.CreateDirectory(UserCommitMetaFullPath);
            }

            if (!Directory.Exists(UserTrashMetaFullPath))
            {
                Directory.CreateDirectory(UserTrashMetaFullPath);
            }

            if (!Directory.Exists(UserCylenoRootFolder))
            {
                Directory.CreateDirectory(UserCylenoRootFolder);
            }
        }
       
        public FilePathLookupTable PathLookupTable { get; set; }

       

        #region events

        /// <summary>
        /// Only settable from outside: WorkContext.StartSession assigns the session's event and
        /// StopSession sets it back to null.
        /// </summary>
        public System.Threading.AutoResetEvent LoadTaskEvent { private get; set; }

        /// <summary>
        /// Signals the event when one is assigned and does nothing otherwise. Because it is an
        /// AutoResetEvent, several calls before the waiting thread wakes count as a single wake-up,
        /// and the event resets after releasing one waiter.
        /// </summary>
        public void ProductNewTaskMessage()
        {
            if (LoadTaskEvent != null)
            {
                LoadTaskEvent.Set();
            }
        }

        #endregion

        #region fields

        public string UserMetaRoot { get; private set; }

        public string UserTaskMetaFullPath { get; private set; }

        public string UserCommitMetaFullPath { get; private set; }

        public string UserTrashMetaFileFullPath { get; private set; }

        public string UserTrashMetaFullPath { get; private set; }

        public string UserPendingTaskFileFullPath { get; private set; }

        public string WorkingTaskFileFullPath { get; private set; }

        public string UserLocalTaskPropertiesFileFullPath { get; private set; }

        public string UserRemoteTaskPropertiesFileFullPath { get; private set; }

        public string UserActivityFileFullPath { get; private set; }

        public string UserStatisticsFileFullPath { get; private set; }

        public string UserFileSystemLocation { get; private set; }

        public string UserCylenoRootFolder { get; private set; }

        /// <summary>
        /// Unlike the paths above, this property and UserSyncStatusFullPath have public setters, so
        /// outside code can repoint them after Build.
        /// </summary>
        public string UserBehaviorSettingsFullPath { get; set; }

        public string UserSyncStatusFullPath { get; set; }
        #endregion
    }
}
