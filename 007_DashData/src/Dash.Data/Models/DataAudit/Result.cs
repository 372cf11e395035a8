namespace Dash.Data.Models.DataAudit
{
    public enum Result
    {
        Unknown,
        Success,
        Failure,

        // The server took the audit: the name the data acceptance view checks for.
        Accepted = Success
    }
}
