using System;
using System.Configuration;
using System.Threading;
using log4net;
using Microsoft.Win32;
using FennoBex.Windows.Utilties;
using CyleNo.SDK;
using CyleNo.WinApp.BLL;
using CyleNo.WinApp.BLL.Events;
using CyleNo.WinApp.BLL.Users;

namespace CyleNo.WinApp
{
    /// <summary>
    /// Starts the desktop client: configures 004, signs in through the SDK and runs the user's
    /// sync session until Ctrl+C or the process is asked to close.
    /// </summary>
    public static class Program
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Usage: CyleNo.exe email password. Exit code 1 for a second copy or missing arguments,
        /// 2 when the sign-in is refused.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();
            if (!ProcessChecker.IsOnlyProcess("CyleNo"))
                return 1;
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: CyleNo.exe <email> <password>");
                return 1;
            }

            Configure();
            string error;
            var workContext = SignInAndStart(args[0], args[1], out error);
            if (workContext == null)
            {
                Console.Error.WriteLine("Sign-in failed: " + error);
                return 2;
            }

            var exit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; exit.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => exit.Set();
            exit.WaitOne();

            Stop(workContext);
            return 0;
        }

        public static void Configure()
        {
            var settings = ConfigurationManager.AppSettings;
            Configurations.Instance
                .ConfigureIdentities("FennoBex", "CyleNo", typeof(Program).Assembly.GetName().Version.ToString())
                .ConfigureAppClient(settings["AppClientId"], settings["AppClientSecret"])
                .ConfigureSystemSettings("ignore.txt", ".cytmp", @"SOFTWARE\CyleNoSettings")
                .ConfigreRuntimeSystemSettings(Environment.OSVersion.VersionString, AppDomain.CurrentDomain.BaseDirectory)
                .ConfigureUserRootName("cyleno")
                .ConfigureMetaFolderNames("meta", "task", "commit", "trash")
                .ConfigureMetaFileNames("commit.xml", "pending.xml", "working.xml", "localprops.xml", "remoteprops.xml", "activity.xml", "statistics.xml")
                .ConfigureBehavior(30, 60, 5)
                .ConfigureUserStateData("syncstatus.xml", "behavior.xml");
        }

        /// <summary>
        /// Signs in and runs the session: profile, WorkContext, groups, root metadata and session;
        /// then the saved revisions, the server's status, the activity list and the scan of offline
        /// changes before the session starts. Null, with the reason, when the sign-in is refused.
        /// </summary>
        public static WorkContext SignInAndStart(string email, string password, out string error)
        {
            var oauth = new OAuth(Configurations.Instance.AppClientId, Configurations.Instance.AppClientSecret);
            if (!oauth.SignIn(email, password, out error))
                return null;
            var client = new Client(oauth);

            var profile = WorkContext.ResolveUserProfile(client);
            _logger.Info("Signed in as " + profile.Item1);

            var workContext = new WorkContext(profile.Item1, profile.Item2, profile.Item3, profile.Item4);
            workContext.ResolveUserGroup(client);
            workContext.ResolveRootMetadata(client);
            workContext.BuildSession(client);

            var session = workContext.SessionContext;
            using (var key = Registry.CurrentUser.CreateSubKey(Configurations.Instance.SystemRegKeyRoot))
            {
                key.SetValue("CurrentCyleNoUser", session.LifeTimeContext.UserID);
            }
            session.InstanceContext.LoadRevisionsFromDisk();
            session.InitServerStatus();
            session.InstanceContext.SyncActivityService.init();
            session.InstanceContext.LocalFileSystemScanner.ScanEntireDriver(null, false, true);

            WorkContext.AppStatusService.Subscribe((s, state) => _logger.Info("Status: " + state.GetMessage().Item1));
            WorkContext.NotificationService.Subscribe((s, notification) => _logger.Info("Notification: " + notification.ToString()));
            workContext.StartSession();
            return workContext;
        }

        public static void Stop(WorkContext workContext)
        {
            workContext.StopSession();
            workContext.OnLogout();
            _logger.Info("Session stopped");
        }
    }
}
