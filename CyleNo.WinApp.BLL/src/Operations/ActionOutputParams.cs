/*
 * Carries the outcome of an action back out of a chain of actions: either a resolved next
 * processing step with an optional error code, or a request that API error handling resolve the
 * outcome. A new instance starts unresolved, with NoError and NeverToBeReached, so callers can
 * tell that nothing set a result.
 */
using CyleNo.WinApp.BLL.Repository;

namespace CyleNo.WinApp.BLL.Operations
{
    /// <summary> A class for returning output information outside of the chains of action </summary>
    public class ActionOutputParams
    {
        /// <summary>
        /// Names who must finish resolving the outcome; ApiErrorHandling is the only value, and it
        /// is also the default a new instance holds.
        /// </summary>
        public enum ResolveActionEnum
        {
            ApiErrorHandling
        }

        public ActionOutputParams()
        {
            HasBeenResolved = false;
            ErrorCode = ScheduleTask.ErrorCode.NoError;
            ProcessingResult = ScheduleTaskConsumer.TaskProcessingNextStep.NeverToBeReached;
        }

        public ResolveActionEnum ResolveAction { get; private set; }

        public bool HasBeenResolved { get; set; }

        public ScheduleTaskConsumer.TaskProcessingNextStep ProcessingResult { get; set; }

        public ScheduleTask.ErrorCode ErrorCode { get; set; }

        public void SetProcessingResult(ScheduleTaskConsumer.TaskProcessingNextStep result)
        {
            ProcessingResult = result;
            HasBeenResolved = true;
        }

        public void SetProcessingResult(ScheduleTaskConsumer.TaskProcessingNextStep result,
            ScheduleTask.ErrorCode errorCode)
        {
            ProcessingResult = result;
            ErrorCode = errorCode;
            HasBeenResolved = true;
        }

        /// <summary>
        /// Marks the outcome as unresolved even if a result was set before; ProcessingResult keeps
        /// its earlier value and only the error code and the resolving action change.
        /// </summary>
        public void RequireAPIErrorHandling(ScheduleTask.ErrorCode errorCode)
        {
            HasBeenResolved = false;
            ResolveAction = ResolveActionEnum.ApiErrorHandling;
            ErrorCode = errorCode;
        }
    }
}
