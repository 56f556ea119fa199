namespace CyleNo.Runtime.Internal.Services
{
    /// <summary>
    /// Entry point for database change notifications for one account.
    /// </summary>
    public interface ISqlDependencyService
    {
        /// <summary>
        /// The flag controls whether a SqlDependency is actually launched.
        /// </summary>
        void Start(string accountGUID, bool launchSqlDependency);
    }
}
