/*
 * Declares a pool of connection strings and a lookup of one connection string by account ID.
 */
using System.Collections.Generic;

namespace CyleNo.Runtime.Internal.Services
{
    public interface IConnStrProvider
    {
        IEnumerable<string> ConnectionStringPool { get; }
        string GetConnectionString(long accountId);
    }
}
