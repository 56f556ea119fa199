namespace CyleNo.WinApp.BLL.Repository
{
    /// <summary>
    /// The item a schedule task works on: a LocalTaskProperty for a change made on this machine, a
    /// RemoteTaskProperty for one made on the server.
    /// </summary>
    public class TaskProperty : ObjectProperties
    {
        protected TaskProperty(string uid)
            : base(uid)
        {
        }
    }
}
