/*
 * Declares a per-account Start call with a flag for launching SQL dependency.
 */
namespace CyleNo.Runtime.Internal.Services
{
    public interface ISqlDependencyService
    {
        void Start(string accountGUID, bool launchSqlDependency);
    }
}
