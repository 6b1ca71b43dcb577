/*
 * Carries an error for display as a task dialog. The public constructor first chains to the
 * private one, which sets Close as the only button and the error icon, then fills the title,
 * content and optional details.
 */
using GalaSoft.MvvmLight;
using TaskDialogInterop;

namespace Selberex.Messages
{
	class ErrorMessage
	{
		public ErrorMessage(string title, string content, string details = null) : this()
		{
			Title = title;
			Content = content;
			Details = details;
		}

		private ErrorMessage()
		{
			MainInstruction = null;
			Details = null;
			Buttons = TaskDialogCommonButtons.Close;
			Icon = VistaTaskDialogIcon.Error;
		}

		public string Title { get; set; }
		public string MainInstruction { get; set; }
		public string Content { get; set; }
		public string Details { get; set; }
		public TaskDialogCommonButtons Buttons { get; set; }
		public VistaTaskDialogIcon Icon { get; set; }
	}
}
