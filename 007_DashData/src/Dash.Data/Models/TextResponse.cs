/*
 * Immutable operation result with a success flag and a message; the message stays null when the
 * one-argument constructor is used.
 */
namespace Dash.Data.Models
{
    public class TextResponse
    {
        public bool Success { get; }
        public string Message { get; }

        public TextResponse(bool success)
        {
            Success = success;
        }

        public TextResponse(bool success, string message)
            : this(success)
        {
            Message = message;
        }
    }
}
