/*
 * A batch response that can report partial failure, giving failed entries both as strings and as
 * error responses.
 */
using System.Collections.Generic;

namespace CyleNo.Connector.Response
{
    public interface IMaybeFailure
    {
        /// <summary>
        /// バッチ要求の中で失敗する要求がなかったかチェックする
        /// </summary>
        bool HasFailure { get; }

        /// <summary>
        /// バッチ要求の中で失敗した要求が含まれていた場合このメソッドを呼び出す
        /// </summary>
        IList<string> Failures { get; }

        IList<ErrorResponse> Errors { get; }
    }
}
