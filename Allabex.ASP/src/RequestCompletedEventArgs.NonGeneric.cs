/*
 * Carries a finished request with its untyped result, error and cancel flag to completion
 * handlers; all four stay settable after construction.
 */
using System;

namespace Allabex.ASP
{
    /// <summary>
    /// Данные события о завершении запроса без типа результата (для подписчиков ServiceClient).
    /// </summary>
    public class RequestCompletedEventArgs : EventArgs, IRequestCompleted
    {
        public RequestCompletedEventArgs(IRequest request, object result, RequestException error, bool cancelled)
        {
            Request = request;
            Result = result;
            Error = error;
            Cancelled = cancelled;
        }

        public IRequest Request { get; set; }

        public object Result { get; set; }

        public RequestException Error { get; set; }

        /// <summary>
        /// True only when Error is set; a cancelled request without an error reports false.
        /// </summary>
        public bool HasError
        {
            get { return Error != null; }
        }

        public bool Cancelled { get; set; }
    }
}
