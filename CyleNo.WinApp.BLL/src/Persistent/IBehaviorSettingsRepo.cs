namespace CyleNo.WinApp.BLL.Persistent
{
    /// <summary>
    /// The store of the user's behavior settings; it has no members, as nothing calls one.
    /// </summary>
    public interface IBehaviorSettingsRepo
    {
    }
}
