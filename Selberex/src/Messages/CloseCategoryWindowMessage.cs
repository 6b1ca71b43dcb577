/*
 * A message with no data; its type alone is the signal.
 */
namespace Selberex.Messages
{
	internal class CloseCategoryWindowMessage
	{
		public CloseCategoryWindowMessage()
		{
		}
	}
}
