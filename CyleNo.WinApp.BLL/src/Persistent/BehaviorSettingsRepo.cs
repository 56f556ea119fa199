namespace CyleNo.WinApp.BLL.Persistent
{
    /// <summary>
    /// The behavior settings store RepositoryTableFactory hands out; nothing in the client reads
    /// or writes a behavior setting through it yet, so it holds nothing.
    /// </summary>
    public class BehaviorSettingsRepo : IBehaviorSettingsRepo
    {
        internal BehaviorSettingsRepo()
        {
        }
    }
}
