using System;

namespace Dash.Util
{
    /// <summary>
    /// Exception type to express that a certain scenario will never be implemented for this project or feature.
    /// </summary>
    public sealed class WillNotImplementException : Exception
    {
        /// <summary>
        /// The message is fixed. No constructor takes a custom message or an inner exception.
        /// </summary>
        public WillNotImplementException() : base("This method will not be implemented and should not be called. It may exist to satisfy the compiler, i.e. interface implementation.") { }
    }
}
