namespace CyleNo.WinApp.BLL.Persistent
{
    /// <summary>
    /// The store of the user's behavior settings (Configurations.UserBehaviorSettingsFileName).
    /// </summary>
    public interface IBehaviorSettingsRepo
    {
    }
}
