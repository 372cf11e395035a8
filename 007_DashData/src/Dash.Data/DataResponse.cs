/*
 * Carries a data operation's outcome as a success flag and message, fixed at construction.
 */
namespace Dash.Data
{
    public class DataResponse
    {
        public bool Successful { get; }
        public string Message { get; }

        public DataResponse(bool successful, string message)
        {
            Successful = successful;
            Message = message;
        }
    }

    /// <summary>
    /// Adds a typed payload alongside the base outcome.
    /// </summary>
    public class DataResponse<T> : DataResponse
    {
        public T Data { get; }

        public DataResponse(bool successful, string message, T data) : base(successful, message)
        {
            Data = data;
        }
    }
}
