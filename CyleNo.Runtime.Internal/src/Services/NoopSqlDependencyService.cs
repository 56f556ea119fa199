/*
 * Implements ISqlDependencyService with an empty Start, so the call does nothing.
 */
namespace CyleNo.Runtime.Internal.Services
{
    public class NoopSqlDependencyService : ISqlDependencyService
    {
        public void Start(string accountGUID, bool launchSqlDependency)
        {
        }
    }
}
