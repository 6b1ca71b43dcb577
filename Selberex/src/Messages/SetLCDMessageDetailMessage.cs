/*
 * Carries text that the LCD view model assigns straight to its detail line.
 */
namespace Selberex.Messages
{
	internal class SetLCDMessageDetailMessage
	{
		public SetLCDMessageDetailMessage(string message) {
			Message = message;
		}

		public string Message { get; set; }
	}
}
