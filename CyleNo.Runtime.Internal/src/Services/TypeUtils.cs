/*
 * Holds a delegate type for handlers of SQL Server change notifications.
 */
using System.Data.SqlClient;

namespace CyleNo.Runtime.Internal.Services
{
    public static class TypeUtils
    {
        public delegate void DbChangeHandler(object sender, SqlNotificationEventArgs e);
    }
}
