/*
 * Treats every ObjectState whose value sorts below RemotelyAdded as a local task.
 */
using CyleNo.WinApp.BLL.Repository;

namespace CyleNo.WinApp.BLL.Extensions
{
    public static class ObjectStateExtension
    {
        public static bool IsLocalTask(this ObjectState status)
        {
            return status < ObjectState.RemotelyAdded;
        }

    }
}
