/*
 * Result of matching a path against ignore patterns; Failure means not ignored.
 */
namespace CyleNo.WinApp.BLL.Policy
{
    public enum PatternMatchCategory
    {
        Failure = 0,

        CyleNoTemporary = 1,

        SystemGenerated = 2,

        OtherTemporary = 3,
    }
}
