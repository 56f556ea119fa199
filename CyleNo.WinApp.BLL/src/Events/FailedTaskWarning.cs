/*
 * A state that carries a failed-task count. Under Equals, any two such states are equal,
 * regardless of their ids or counts.
 */
namespace CyleNo.WinApp.BLL.Events
{
    public class FailedTaskWarning : AppState
    {
        public FailedTaskWarning(int failedNumber)
        {
            this.failedNumber = failedNumber;
        }

        public int failedNumber { get; private set; }

        public override string ToString()
        {
            return "FailedTaskWarning";
        }

        public override bool Equals(AppState other)
        {
            return other is FailedTaskWarning;
        }
    }
}
