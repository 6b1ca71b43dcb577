/*
 * Wraps a single URL string for sending through the messenger.
 */
namespace Selberex.Messages
{
	public class QueueFilegroupUrlMessage
	{
		public string Url { get; set; }

		public QueueFilegroupUrlMessage(string url) {
			Url = url;
		}
	}
}
