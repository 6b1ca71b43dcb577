/*
 * Carries one string payload, set at construction and writable afterwards.
 */
namespace Selberex.Messages
{
    class PopDefaultLCDMessageMessage
    {
        public PopDefaultLCDMessageMessage(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}
