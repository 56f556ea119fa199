using CyleNo.Connector.Response;
using CyleNo.Connector.Translator;
using CyleNo.Runtime.Interfaces.Operations;

namespace CyleNo.WinApp.BLL.Extensions
{
    public static class ErrorResponseExtensions
    {
        public static string PrettyPrint(this ErrorResponse response)
        {
            // Null messages print as empty text, for example "Error:  (5) -- Sub Error:  (0)".
            return string.Format(
                                 "Error: {0} ({1}) -- Sub Error: {2} ({3})",
                                 response.Error ?? string.Empty,
                                 response.ErrorCode,
                                 response.SubError ?? string.Empty,
                                 response.SubErrorCode
                );
        }

        /// <summary>
        /// The server refused the name because an item of that name is already there.
        /// </summary>
        public static bool IsNameAlreadyInUse(this ErrorResponse response)
        {
            return response.ErrorCode == (int)ErrorGroup.Operation
                   && response.SubErrorCode == (int)OperationProcessingResult.FileNameWasOccupied;
        }

        /// <summary>
        /// The file's content cannot be had yet; the caller may try again.
        /// </summary>
        public static bool IsFileContentNotAvailable(this ErrorResponse response)
        {
            return response.ErrorCode == (int)ErrorGroup.Operation
                   && response.SubErrorCode == (int)OperationProcessingResult.FileContentUnavailable;
        }
    }
}
