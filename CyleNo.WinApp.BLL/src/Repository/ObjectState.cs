/*
 * LocallyAdded 6 and LocallyDeleted 14 include LocallyModified's bit 2, so a flag test matches all
 * three; compare whole values instead.
 */
using System;

namespace CyleNo.WinApp.BLL.Repository
{
    [Flags]
    public enum ObjectState : int
    {
        Undefined = 0,
        Normal = 1,
        LocallyModified = 2,
        LocallyRenamed = 4,
        LocallyAdded = 6,
        LocallyDeleted = 14,
        LocallyFreedup = 16,
        RemotelyAdded = 1024,
        RemotelyDeleted = 2048
    }
}
