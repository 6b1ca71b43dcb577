namespace Selberex.Messages {
	/// <summary>
	/// Content language has changed and all should update.
	/// </summary>
	internal class ContentLanguageChangedMessage
	{
		/// <summary>
		/// Language is the newly chosen content language.
		/// </summary>
		public ContentLanguageChangedMessage(string language) {
			Language = language;
		}

		public string Language { get; set; }
	}
}
