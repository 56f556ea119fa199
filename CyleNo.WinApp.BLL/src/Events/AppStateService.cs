/*
 * A SingletonServiceCenter typed to AppState, adding no members of its own.
 */
namespace CyleNo.WinApp.BLL.Events
{
    public class AppStateService : SingletonServiceCenter<AppState>
    {
    }
}
