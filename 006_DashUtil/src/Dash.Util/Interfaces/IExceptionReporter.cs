using System;
using System.Collections.Generic;

namespace Dash.Util.Interfaces
{
    /// <summary>
    /// ExceptionHandler calls SetUserInfo right before each send. Tags may already contain the
    /// distribution name.
    /// </summary>
    public interface IExceptionReporter
    {
        /// <summary>
        /// Sets the user info.
        /// </summary>
        /// <param name="email">Email.</param>
        /// <param name="firstName">First name.</param>
        /// <param name="lastName">Last name.</param>
        /// <param name="deviceId">Device identifier.</param>
        void SetUserInfo(string email, string firstName, string lastName, string deviceId);

        /// <summary>
        /// Sends the exception with the provided tags.
        /// </summary>
        /// <param name="ex">Exception.</param>
        /// <param name="tags">Tags.</param>
        void Send(Exception ex, IList<string> tags);

        /// <summary>
        /// Receives the same prepared exception and tags as Send, from
        /// ExceptionHandler.SendInBackground.
        /// </summary>
        void SendInBackground(Exception ex, IList<string> tags);
    }
}
