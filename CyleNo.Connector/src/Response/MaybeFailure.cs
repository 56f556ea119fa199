/*
 * Tracks per-item failures for batch responses as two parallel lists, failure names and their
 * ErrorResponse causes, which SetError adds in pairs. HasFailure is derived from the failure
 * count. Accept remaps each failure name with id 0. Union appends both lists to the aggregator and
 * returns it without calling the base Union.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyleNo.Connector.Response
{
    public class MaybeFailure : RevisionStateResponse, Response.IMaybeFailure
    {
        List<String> _failures;

        List<ErrorResponse> _errors;

        [JsonProperty("hasFailure")]
        public bool HasFailure
        {
            // Serialized as hasFailure but computed, so it is true exactly when Failures is
            // non-empty.
            get { return this.Failures.Count > 0 ; }
        }
        
        [JsonProperty("failures")]
        public IList<string> Failures
        {
            get { return this._failures; }
        }


        [JsonProperty("errors")]
        public IList<ErrorResponse> Errors
        {
            get { return this._errors; }
        }

        #region Ctors
        public MaybeFailure()
        {
            _failures = new List<string>();
            _errors = new List<ErrorResponse>();
        }
        #endregion

        #region Implementation of Response.IMaybeFailure

        public void SetError(string failureItem, ErrorResponse failureCause)
        {
            _failures.Add(failureItem);

            // Adding to both lists together keeps index i of Failures matched with index i of
            // Errors.
            _errors.Add(failureCause);
        }

        public override void Accept(IResponseVisitor vistor)
        {
            for (int i = 0; i < this._failures.Count; i++)
            {
                _failures[i] = vistor.Apply(_failures[i], 0);
            }
        }
        public override void Accept(IResponseModelVisitor modelVisitor)
        {
        }

        public override IResponse Union(IResponse aggregator)
        {
            var a = aggregator as MaybeFailure;
            a._failures.AddRange(this.Failures);
            a._errors.AddRange(this._errors);


            return a;
        }
        #endregion
    }
}
