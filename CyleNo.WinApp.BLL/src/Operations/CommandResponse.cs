/*
 * Command outcomes, numbered from 1, so 0 matches no member.
 */
namespace CyleNo.WinApp.BLL.Operations
{
    public enum CommandResponse
  {
        Success = 1,
        WillNeverGoThrough = 2,
        MayGoThrough = 3,
        InvokeApiFailure = 4,
        NameAlreadyInUse = 5
      }
}
