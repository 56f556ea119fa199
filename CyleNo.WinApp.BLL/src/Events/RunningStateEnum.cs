/*
 * Running states of the application; Exit is set to 10.
 */
namespace CyleNo.WinApp.BLL.Events
{
    public enum RunningStateEnum : int
    {
        Start = 0,
        Inactive = 1,
        Active = 2,
        Offline = 3,
        Exit = 10
    }
}
