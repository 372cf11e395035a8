/*
 * Re-wraps an OperationCanceledException under its own type, keeping its message, its token and
 * the original as inner exception.
 */
using System;

namespace Dash.Data
{
    [Serializable]
    public class ExpectedCancellationException : OperationCanceledException
    {
        public ExpectedCancellationException(OperationCanceledException innerException)
            : base(innerException.Message, innerException, innerException.CancellationToken)
        {
        }
    }
}
