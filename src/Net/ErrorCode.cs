/*
 * Error object deserialized from a reply: Code selects the message, and Args fill its
 * placeholders.
 */
namespace bralafen.Net
{
    internal class ErrorCode
    {
        public object[] Args { get; set; }
        public int Code { get; set; }
    }
}
