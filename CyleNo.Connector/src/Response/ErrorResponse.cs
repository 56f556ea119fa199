/*
 * Describes one error as a group code and message, plus a finer sub code and sub message, with
 * optional string data. Its setters are private, so the values come only from the two-argument
 * constructor and SetSubError. Neither visitor has anything to remap.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public class ErrorResponse : JSONResponse
    {
        [JsonProperty("error")]
        public String Error { get; private set; }
        [JsonProperty("errorCode")]
        public int ErrorCode { get; private set; }
        [JsonProperty("subError")]
        public string SubError { get; private set; }
        [JsonProperty("subErrorCode")]
        public int SubErrorCode { get; private set; }

        public ErrorResponse() : base() { }

        public ErrorResponse(int errorCode, string errorMsg)
        {
            this.ErrorCode = errorCode;
            this.Error = errorMsg;
            // Starts with an empty sub message and sub code 0 until SetSubError is called.
            this.SubError = string.Empty;
            this.SubErrorCode = 0;
        }
        public void SetSubError(int code, string msg)
        {
            this.SubErrorCode = code;
            this.SubError = msg;
        }

        [JsonProperty("data", NullValueHandling=NullValueHandling.Ignore)]
        public IDictionary<string, string> Data { get; set; }

        #region Implementation of IResponse
        public override void Accept(IResponseVisitor vistor)
        {
        }

        public override void Accept(IResponseModelVisitor modelVisitor)
        {
        }
        #endregion
    }
}
