namespace CyleNo.WinApp.BLL.Persistent
{
    /// <summary>
    /// The one behavior settings store, handed out by RepositoryTableFactory.
    /// </summary>
    public class BehaviorSettingsRepo : IBehaviorSettingsRepo
    {
        internal BehaviorSettingsRepo()
        {
        }
    }
}
