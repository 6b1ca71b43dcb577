/*
 * Handler signatures for the two selections, a vote and a language, each with its own args type.
 */
namespace Selberex.Views
{
    public delegate void RatingSelectedHandler(object sender, RatingSelectedHandlerArgs args);

    public delegate void LanguageRatingSelectedHandler(object sender, LanguageRatingSelectedHandlerArgs args);
}
