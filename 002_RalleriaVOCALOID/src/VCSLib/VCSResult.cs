/*
 * Holds a success-or-failure outcome. The parameterless constructor marks success, and the
 * exception constructor marks failure and stores the exception. The outcome is fixed at
 * construction, and IsSuccess and IsFailure are always opposites.
 */
using System;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSResult
    {
        /// <summary>
        /// Can be set afterwards without changing the outcome, so a success result may still carry
        /// an exception.
        /// </summary>
        public Exception Exception { get; set; }

        private readonly Result result;

        private enum Result
        {
            Success,
            Failure
        }

        public VCSResult()
        {
            result = Result.Success;
        }

        public VCSResult(Exception exception)
        {
            result = Result.Failure;
            Exception = exception;
        }

        public bool IsSuccess
        {
            get
            {
                return result == Result.Success;
            }
        }
        public bool IsFailure
        {
            get
            {
                return result == Result.Failure;
            }
        }
    }
}
