/*
 * Sets up one user's working state after sign-in. The constructor URL-encodes the email and uses
 * it to build the life-time context and the on-disk folders, then creates the sync metrics and
 * starts an instance context over both. The static and instance Resolve methods fill in the
 * profile, groups and root metadata from the API client, throwing APIFailureException when
 * required data is missing. BuildSession must precede StartSession and StopSession, and OnLogout
 * stops the instance context that the constructor started.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Web;

using log4net;
using log4net.Core;
using CyleNo.SDK;
using CyleNo.SDK.Interfaces.Models;
using CyleNo.SDK.Interfaces.Response;
using CyleNo.WinApp.BLL.BLLSetting;
using CyleNo.WinApp.BLL.Events;
using CyleNo.WinApp.BLL.Exceptions;
using CyleNo.WinApp.BLL.Extensions;
using CyleNo.WinApp.BLL.Notification;
using CyleNo.WinApp.BLL.Operations;
using CyleNo.WinApp.BLL.Realtime;
using CyleNo.WinApp.BLL.Repository;

using CyleNo.WinApp.BLL.Utilities;
using ObjectModel = CyleNo.Connector.Model.ObjectModel;
using CyleNo.WinApp.BLL.Users;

namespace CyleNo.WinApp.BLL.Users
{
    public class WorkContext
    {
        private static ILog _logger = LogManager.GetLogger(typeof (WorkContext));
        /// <summary>
        /// Defaults to 4; being public static and writable, it is shared by every WorkContext in
        /// the process.
        /// </summary>
        public static int SessionMaxAttempts = 4;
        private CyleNo.WinApp.BLL.Repository.Statistics _runningStatistics;
        #region Global resources
       

        /// <summary>
        /// Process-wide services, shared by every WorkContext instance rather than owned by one.
        /// </summary>
        public static SingletonServiceCenter<AppState> AppStatusService = new SingletonServiceCenter<AppState>();
        public static SingletonServiceCenter<Notification.Notification> NotificationService = new SingletonServiceCenter<Notification.Notification>();

        private readonly UserLifeTimeContext _lifeTimeContext;
        private readonly UserFileSystemContext _fileSystemContext;
        private readonly UserInstanceContext _instanceContext;
        private readonly UserSyncMetrics _syncMetrics;

        #endregion

        /// <summary>
        /// Returns the same metrics instance handed to the instance context and, once built, to the
        /// session context.
        /// </summary>
        public UserSyncMetrics GetSyncMetrics()
        {
            return _syncMetrics;
        }

        public WorkContext(string email, long accountId, string accountGuid,string avatar)
        {
            var encodedEmail = HttpUtility.UrlEncode(email);

            _lifeTimeContext = new UserLifeTimeContext();
            _lifeTimeContext.Build(encodedEmail, accountId, accountGuid,avatar);

            _fileSystemContext = new UserFileSystemContext();
            _fileSystemContext.Build(encodedEmail);
            // Build runs first because EnsureDirectriesExist relies on the paths it sets.
            _fileSystemContext.EnsureDirectriesExist();
            
            _syncMetrics = new UserSyncMetrics();            

            _instanceContext = new UserInstanceContext(_fileSystemContext, _syncMetrics);
            _instanceContext.Start();


        }

        /// <summary>
        /// Returns (email, id, accountGuid, avatar path). Profile fields are read only when both
        /// API calls return data, and an id that does not parse stays 0.
        /// </summary>
        public static Tuple<string, long, string, string> ResolveUserProfile(Client client)
        {
            var errorMessage = string.Empty;
            var userProfile = client.CustomerApi.GetUserProfileWithStorageUsage(out errorMessage);
            var extendedUserProfile = client.CustomerApi.GetExtendedUserProfile(ref errorMessage);

            var email = string.Empty;
            long id = 00;
            var accountGuid = string.Empty;
            var avatarContent = new byte[0];

            if (userProfile != null && extendedUserProfile != null)
            {
                email = userProfile["email"];
                long.TryParse(userProfile["userID"], out id);
                accountGuid = extendedUserProfile["userGUID"];
            }

            string path="";
            // Avatar failures, including a missing, malformed or empty image, are swallowed, and
            // the path is left "" in that case.
            try
            {
                if (userProfile != null && extendedUserProfile != null)
                    avatarContent = Convert.FromBase64String(extendedUserProfile["avatarContent"]);
                using (MemoryStream Stream = new MemoryStream(avatarContent))
                {
                    Stream.Position = 0;
                    Bitmap bmp = new Bitmap(Stream);

                    // The avatar is written as <accountGuid>.png under the local application data
                    // folder, replacing any file already there.
                    path = Path.Combine(
                                                          Environment.GetFolderPath(
                                                              Environment.SpecialFolder.LocalApplicationData),
                                                          "FennoBex\\CyleNo",
                                                          accountGuid + ".png");

                    

                    if(File.Exists(path))
                        File.Delete(path);

                    
                    bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                    bmp.Dispose();
                      
                   
                }
            }
            catch(Exception)
            {
                //do nothing
            }

            // This check runs after the avatar step, so an avatar file may already be written when
            // it throws. A missing or empty field, or an id of 0 or less, fails the whole call.
            if (string.IsNullOrWhiteSpace(email) || id <= 0 || string.IsNullOrWhiteSpace(accountGuid))
            {
                throw new APIFailureException();
            }
            return Tuple.Create(email, id, accountGuid,path);
        }

         /// <summary>
         /// Replaces the whole group list of the file-system context with the server's groups; a
         /// null result throws and leaves the stored list unchanged.
         /// </summary>
         public void ResolveUserGroup(Client client)
        {
            var errorMessage = string.Empty;
            var userGroups = client.GroupApi.ListGroups(out errorMessage);
          
            if (userGroups == null)
            {
                throw new APIFailureException();
            }
            _fileSystemContext.GroupMetadata = userGroups.Select(x => GroupMetadata.MapFromGroupModel(x)).ToList();
        }

        /// <summary>
        /// Looks up the root entry by its fixed name under the repository id of the separator path.
        /// When the entry is absent, the server's Init result is turned into metadata and added to
        /// the repository with an empty callback, and a failed Init throws. Either way, the
        /// life-time context is built from the root entry.
        /// </summary>
        public void ResolveRootMetadata(Client client)
        {
            var parentId = _fileSystemContext.GetMetadataRepoId(Path.DirectorySeparatorChar.ToString());
            var rootMeta = _fileSystemContext.LookupMetadataByName(parentId, "cyleno");

            if (rootMeta == null)
            {
                var initResult = client.FileApi.Init();
                if (initResult.Ok)
                {
                    var objectModel = initResult.GetData();

                    rootMeta = new SyncMetadata(objectModel.MakeProperties(_fileSystemContext), 0, null, null, null, null, 0, 0);
                    rootMeta.AddIntoRepo(parentId, () => { });

                    _lifeTimeContext.Build(rootMeta);
                }
                else
                {
                    throw new APIFailureException();
                }
            }
            else
            {
                _lifeTimeContext.Build(rootMeta);
            }
        }

        #region Local resources

        public UserSessionContext SessionContext
        {
            get { return _sessionContext; }
        }

        /// <summary>
        /// Volatile, so threads reading SessionContext see the latest instance assigned by
        /// BuildSession.
        /// </summary>
        private volatile UserSessionContext _sessionContext;
        public void BuildSession(Client client)
        {
          
            _sessionContext = new UserSessionContext(_lifeTimeContext, _fileSystemContext, _instanceContext, _syncMetrics,client);
        }

        public void StartSession()
        {
            // Wired before Start, so new-task messages from the file-system context reach the
            // loader's event once the threads run.
            _fileSystemContext.LoadTaskEvent = _sessionContext.LoadTaskEvent;
            _sessionContext.Start();
          
        }

        public void StopSession()
        {
            // Unhooked first, so ProductNewTaskMessage stops signaling the session being shut
            // down; afterwards an empty CookieCollection is passed to CookieSet.Set.
            _fileSystemContext.LoadTaskEvent = null;
            _sessionContext.Stop();
            CookieSet.Set(new CookieCollection());
        }

        public void OnLogout()
        {
            _instanceContext.Stop();
        }
        #endregion
    }
}
