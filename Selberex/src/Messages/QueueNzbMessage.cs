/*
 * Message carrying one filename to be queued.
 */
namespace Selberex.Messages
{
	internal class QueueNzbMessage
	{
		public QueueNzbMessage(string filename)
		{
			Filename = filename;
		}

		public string Filename { get; set; }
	}
}
