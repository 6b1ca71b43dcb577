/*
 * Carries no data; the message type alone is the signal.
 */
namespace Selberex.Messages
{
	internal class NeedAuthMessage
	{
		public NeedAuthMessage() {
		}
	}
}
