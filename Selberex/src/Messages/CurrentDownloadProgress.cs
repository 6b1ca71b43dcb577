/*
 * Carries either a min, max and current range or an indeterminate flag; each constructor leaves
 * the other part at its default.
 */
namespace Selberex.Messages
{
	internal class CurrentDownloadProgress
	{
		public CurrentDownloadProgress(double min, double max, double current) {
			Min = min;
			Max = max;
			Current = current;
		}

		public CurrentDownloadProgress(bool indeterminate) {
			Indeterminate = indeterminate;
		}

		public double Min { get; set; }
		public double Max { get; set; }
		public double Current { get; set; }

		public bool Indeterminate { get; set; }
	}
}
