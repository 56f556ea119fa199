/*
 * Exposes per-request data: target volume, command, account identity, user group id and timestamp.
 */
using System;
namespace CyleNo.Connector
{
    public interface IRequestContext
    {
        TargetVolumeEnum TargetVol { get; }
        string Cmd { get; }
        string AccountGUID { get; }
        string AccountName { get; }
        string Guid { get; }
        int UserGroupId { get; }
        DateTime TimeStamp { get; }
    }
}
