namespace Selberex.Models
{
	/// <summary>
	/// Represents a comment to a filegroup on the server.
	/// </summary>
	public class Comment
	{
		/// <summary>
		/// Both values are stored as given, with no null check.
		/// </summary>
		public Comment(string user, string message)
		{
			User = user;
			Message = message;
		}

		public string User { get; set; }
		public string Message { get; set; }
	}
}
