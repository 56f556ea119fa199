using CyleNo.Connector.Response;

namespace CyleNo.SDK
{
    /// <summary>
    /// Result of one server call: data, a refusal by the server (HasLogicError, GetError), or a
    /// transport failure (AnyExceptionOnAPICall; GetError then describes it).
    /// </summary>
    public class ApiResult<T>
    {
        private readonly T _data;
        private readonly ErrorResponse _error;

        internal ApiResult(T data, ErrorResponse error, bool transportFailure)
        {
            _data = data;
            _error = error;
            AnyExceptionOnAPICall = transportFailure;
        }

        public bool Ok
        {
            get { return !AnyExceptionOnAPICall && _error == null; }
        }

        public bool AnyExceptionOnAPICall { get; private set; }

        public bool HasLogicError
        {
            get { return !AnyExceptionOnAPICall && _error != null; }
        }

        public T GetData()
        {
            return _data;
        }

        public ErrorResponse GetError()
        {
            return _error;
        }

        /// <summary>
        /// The same outcome carrying other data, for calls that answer with a part of the body.
        /// </summary>
        internal ApiResult<TOut> Select<TOut>(System.Func<T, TOut> part)
        {
            return new ApiResult<TOut>(Ok ? part(_data) : default(TOut), _error, AnyExceptionOnAPICall);
        }
    }
}
