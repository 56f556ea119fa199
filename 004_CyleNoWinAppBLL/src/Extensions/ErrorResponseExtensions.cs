using CyleNo.Connector.Response;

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
    }
}
