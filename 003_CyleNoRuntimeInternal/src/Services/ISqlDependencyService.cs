namespace CyleNo.Runtime.Internal.Services
{
    public interface ISqlDependencyService
    {
        /// <summary>
        /// The flag lets a caller start without launching the dependency listener.
        /// </summary>
        void Start(string accountGUID, bool launchSqlDependency);
    }
}
