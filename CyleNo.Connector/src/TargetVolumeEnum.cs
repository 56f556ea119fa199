/*
 * Which kind of volume a request targets; the values are 0, 1 and 2 by default.
 */
namespace CyleNo.Connector
{
    public enum TargetVolumeEnum
    {
        User,
        ShareLink,
        Group,
    }
}
