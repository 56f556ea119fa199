/*
 * Holds the application's configuration as one shared object whose values are set in groups by
 * Configure methods and then read as properties. Each Configure method only stores its arguments
 * and returns the same instance, so startup code can chain the calls;
 * ConfigreRuntimeSystemSettings also derives one path from them. ConfigureSystemSettings has to
 * run before ConfigreRuntimeSystemSettings, because the latter combines the settings folder with
 * the ignore-list file name stored by the former. Until its group is configured, a string property
 * is null and an int property is zero.
 */
using System;

namespace CyleNo.WinApp.BLL
{
    public class Configurations
    {
        /// <summary>
        /// Created once when the type is first used; with the constructor private, Instance is the
        /// only way to reach the values.
        /// </summary>
        public static Configurations Instance = new Configurations();

        private Configurations()
        {

        }

        #region Identity

        public string Version { get; private set; }

        public string Company { get; private set; }

        public string Product { get; private set; }

        /// <summary>
        /// Arguments arrive in company, product, version order, and returning this lets further
        /// Configure calls be chained on Instance.
        /// </summary>
        public Configurations ConfigureIdentities(string company, string product, string version)
        {
            this.Version = version;
            this.Product = product;
            this.Company = company;
            return this;
        }

        public string AppClientId { get; private set; }

        public string AppClientSecret { get; private set; }

        public Configurations ConfigureAppClient(string clientId, string clientSecret)
        {
            this.AppClientId = clientId;
            this.AppClientSecret = clientSecret;
            return this;
        }

        #endregion

        #region System Config

        public string SystemRegKeyRoot { get; private set; }

        public string SystemIgnoreListFileName { get; private set; }

        public string SystemTmpExtension { get; private set; }

        /// <summary>
        /// Parameters come as ignore list, temporary extension, registry root, which is not the
        /// order the properties are declared in.
        /// </summary>
        public Configurations ConfigureSystemSettings(string ignoreList, string tmpExtension, string regKeyRoot)
        {
            this.SystemIgnoreListFileName = ignoreList;
            this.SystemTmpExtension = tmpExtension;
            this.SystemRegKeyRoot = regKeyRoot;
            return this;
        }

        #endregion

        #region File System
      
        public string UserFileSystemRootName { get; private set; }

        public Configurations ConfigureUserRootName(string root)
        {
            this.UserFileSystemRootName = root;
            return this;
        }
    
        public string UserMetaFileSystemRootName { get; private set; }

        public string UserTaskMetaFolderName { get; private set; }

        public string UserCommitMetaFolderName { get; private set; }

        public string UserTrashMetaFolderName { get; private set; }

        public Configurations ConfigureMetaFolderNames(string metaRoot, string taskMeta, string commitMeta, string trashMeta)
        {
            this.UserMetaFileSystemRootName = metaRoot;
            this.UserTaskMetaFolderName = taskMeta;
            this.UserCommitMetaFolderName = commitMeta;
            this.UserTrashMetaFolderName = trashMeta;

            return this;
        }

        public string UserCommitMetaFileName { get; private set; }

        public string UserPendingTaskFileName { get; private set; }

        public string UserWorkingTaskFileName { get; private set; }

        public string UserLocalTaskPropertiesFileName { get; private set; }

        public string UserRemoteTaskPropertiesFileName { get; private set; }

        /// <summary>
        /// Unlike its neighbours this setter is public, so the name can also be replaced after
        /// ConfigureMetaFileNames has run.
        /// </summary>
        public string UserActivityMetaFileName { get; set; }

        public string UserStatisticsFileName { get; private set; }

        /// <summary>
        /// The seven arguments map by position to the seven file-name properties above; swapping
        /// two of these strings would still compile and would exchange the names.
        /// </summary>
        public Configurations ConfigureMetaFileNames(string commitMetafile, string pendingTaskFile, string workingTaskFile, string localTaskPropFile, string remoteTaskPropFile, string userActivity, string statistics)
        {
            this.UserCommitMetaFileName = commitMetafile;
            this.UserPendingTaskFileName = pendingTaskFile;
            this.UserWorkingTaskFileName = workingTaskFile;
            this.UserLocalTaskPropertiesFileName = localTaskPropFile;
            this.UserRemoteTaskPropertiesFileName = remoteTaskPropFile;
            this.UserActivityMetaFileName = userActivity;
            this.UserStatisticsFileName = statistics;
            return this;
        }
        #endregion


        #region behavior

        public int PingInterval { get; private set; }

        public int PollInterval { get; private set; }

        public int MaximalScheduleAttempts { get; private set; }

        /// <summary>
        /// The third argument is stored as MaximalScheduleAttempts; no range check is made, so zero
        /// or negative values are kept as given.
        /// </summary>
        public Configurations ConfigureBehavior(int pingInteval, int pollInterval, int singleTaskScheduleUpperBound)
        {
            this.PingInterval = pingInteval;
            this.PollInterval = pollInterval;
            this.MaximalScheduleAttempts = singleTaskScheduleUpperBound;
            return this;
        }

        #endregion

        #region system settings in runtime

        public string OSVersion { get; private set; }

        public string SystemIgnoreListFileFullPath { get; private set; }

        public string SystemSettingsFullPath { get; private set; }

        public Configurations ConfigreRuntimeSystemSettings(string osVersion, string settingPath)
        {
            this.OSVersion = osVersion;
            this.SystemSettingsFullPath = settingPath;
            // Path.Combine throws ArgumentNullException while either part is null; for a settings
            // folder c:\settings and an ignore list named ignore.lst it yields
            // c:\settings\ignore.lst.
            this.SystemIgnoreListFileFullPath = System.IO.Path.Combine(settingPath, SystemIgnoreListFileName);
            return this;
        }

        #endregion

        #region user state data

        public string UserSyncStatusFileName { get; private set; }

        public string UserBehaviorSettingsFileName { get; private set; }

        public Configurations ConfigureUserStateData(string syncStatus, string behavior)
        {
            this.UserSyncStatusFileName = syncStatus;
            this.UserBehaviorSettingsFileName = behavior;
            return this;
        }

        #endregion

    }
}
