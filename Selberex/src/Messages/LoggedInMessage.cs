/*
 * Empty message class with no data, so only its type tells receivers anything.
 */
namespace Selberex.Messages
{
    class LoggedInMessage
    {
        public LoggedInMessage()
        {
        }
    }
}
