/*
 * Immutable audit event request: an event id, optionally with first and last name, email and
 * PnrLocator.
 */
namespace Dash.Data.Models.Post
{
    public sealed class DataAuditRequest
    {
        public DataAudit.EventId EventId { get;  }
        public string FirstName { get; }
        public string LastName { get; }
        public string Email { get; }
        public string PnrLocator { get; }

        /// <summary>
        /// Leaves the name, email and PnrLocator fields null.
        /// </summary>
        public DataAuditRequest(DataAudit.EventId eventId)
        {
            EventId = eventId;
        }

        /// <summary>
        /// Chains to the event-only constructor, then sets the remaining fields.
        /// </summary>
        public DataAuditRequest(DataAudit.EventId eventId, string firstName, string lastName, string email, string pnrLocator)
            : this(eventId)
        {
            FirstName = firstName;
            LastName = lastName;
            Email = email;
            PnrLocator = pnrLocator;
        }
    }
}
