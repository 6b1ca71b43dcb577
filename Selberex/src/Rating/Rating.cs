namespace Selberex.Rating
{
    /// <summary>
    /// A user's vote on a filegroup; RatingService maps it to and from the daemon's strings.
    /// </summary>
    public enum Rating
    {
        Bad,
        NotSet,
        Good
    }

    /// <summary>
    /// The language a user reports for a filegroup; Blank means none.
    /// </summary>
    public enum Language
    {
        Blank,
        English,
        German,
        French,
        Spanish
    }

    public interface IRatingService
    {
        void RateFilegroup(long filegroupId, Rating rating);
        void LanguageFilegroup(long filegroupId, Language language);
    }
}
