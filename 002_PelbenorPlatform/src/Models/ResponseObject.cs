using System.Linq;

namespace Pelbenor.Platform.Models
{
    /// <summary>An error reply of the web platform: a message, the exception's message and the inner error.</summary>
    public class ResponseObject
    {
        public string Message { get; set; }
        public string ExceptionMessage { get; set; }
        public ResponseObject InnerException { get; set; }

        public string GetFullMessage()
        {
            return string.Join(". ", new[] { Message, ExceptionMessage, InnerException?.GetFullMessage() }.Where(m => !string.IsNullOrWhiteSpace(m)));
        }
    }
}
