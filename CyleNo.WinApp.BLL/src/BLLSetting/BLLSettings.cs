/*
 * Static pass-through to the shared Settings.Default instance for two values: whether items
 * deleted on the server are kept, and the force-sync period. Setter changes are written out only
 * when Save is called.
 */
namespace CyleNo.WinApp.BLL.BLLSetting
{
    public static class BLLSettings
    {
        public static bool KeepServerDeletedItem
        {
            get
            {
                return Settings.Default.KeepServerDeletedItem;
            }
            set
            {
                Settings.Default.KeepServerDeletedItem = value;
            }
        }

        public static long ForceSyncPeriod
        {
            get
            {
                return Settings.Default.ForceSyncPeriod;
            }
            set
            {
                Settings.Default.ForceSyncPeriod = value;
            }
        }


        public static void Save()
        {
            Settings.Default.Save();
        }
    }
}
