/*
 * Validation outcome holding either the response pair, marked as success, or an exception, marked
 * as failure.
 */
using System;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSValidationResponseResult : VCSResult
    {
        public VCSValidationResponse Response { get; set; }
        public VCSActivationErrorResponse ErrorResponse { get; set; }

        /// <summary>
        /// Uses the base parameterless constructor, so the result counts as success even when
        /// errorResponse is non-null.
        /// </summary>
        public VCSValidationResponseResult(VCSValidationResponse response, VCSActivationErrorResponse errorResponse)
        {
            this.Response = response;
            this.ErrorResponse = errorResponse;
        }

        public VCSValidationResponseResult(Exception ex)
            : base(ex)
        {
        }
    }
}
