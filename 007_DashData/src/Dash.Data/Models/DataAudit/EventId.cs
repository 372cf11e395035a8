/*
 * Audit event codes: PPRegister is 1, so SaveMembershipNumber is 2.
 */
namespace Dash.Data.Models.DataAudit
{
    public enum EventId
    {
        PPRegister = 1,
        SaveMembershipNumber
    }
}
