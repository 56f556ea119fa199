/*
 * Lists the file operation kinds, each member pinned to an explicit value from 0 to 5.
 */
namespace CyleNo.Runtime.Internal.FileSystemRep
{
    #region Enumerations

    public enum FileOperationEnum
    {
        Create = 0,
        Rename = 1,
        Delete = 2,
        Restore = 3,
        Move = 4,
        Edit = 5
    }
    #endregion
}
