namespace Dash.Data.Models.DataAudit
{
    public enum EventId
    {
        ClientAppLaunched,
        PPRegister,
        SaveMembershipNumber
    }
}
