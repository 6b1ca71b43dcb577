/*
 * Turns a user's rating or language choice for a filegroup into a "rating" protocol request, and
 * converts between the Rating and Language enums and the strings those requests carry. Each send
 * method resolves a new ProtocolConnection from the kernel, builds a dictionary with the filegroup
 * id and the converted value, and queues it at normal priority without acting on the reply.
 * StringToRating and StringToLanguage map the other way and fall back to NotSet or Blank for any
 * string they do not recognise.
 */
using System.Collections.Generic;
using Selberex.Protocol;
using Ninject;

namespace Selberex.Rating
{
    internal class RatingService : IRatingService
    {
        private readonly IKernel _kernel;

        /// <summary>
        /// The kernel is kept instead of one connection so that every call can resolve its own
        /// ProtocolConnection.
        /// </summary>
        public RatingService(IKernel kernel)
        {
            _kernel = kernel;
        }

        #region Implementation of IRatingService

        public void RateFilegroup(long filegroupId, Rating rating)
        {
            var connection = _kernel.Get<ProtocolConnection>();
            var request = new ProtocolRequest("rating", "set_rating",
                new Dictionary<string, object>
                                {
                                    { "filegroup_id", filegroupId },
                                    { "rating", RatingToString(rating) },
                                },
                ProtocolRequest.RequestPriority.PriorityNormal);
            // Empty success and error callbacks are passed, so the response and any failure are
            // dropped and callers get no confirmation.
            connection.QueueRequest(request, 
                response  => { },
                (error, message, response) => { });
        }

        public void LanguageFilegroup(long filegroupId, Language language)
        {
            var connection = _kernel.Get<ProtocolConnection>();
            var request = new ProtocolRequest("rating", "set_language_rating",
                new Dictionary<string, object>
                                {
                                    { "filegroup_id", filegroupId },
                                    { "language", LanguageToString(language) },
                                },
                ProtocolRequest.RequestPriority.PriorityNormal);
            // Queued without callbacks, unlike RateFilegroup.
            connection.QueueRequest(request);
        }

        #endregion
        private static string RatingToString(Rating rating)
        {
            // NotSet is sent as "neutral", and so is any value outside the three known members,
            // which StringToRating then reads back as NotSet.
            switch (rating)
            {
                case Rating.Bad:
                    return "bad";
                case Rating.NotSet:
                    return "neutral";
                case Rating.Good:
                    return "good";
                default:
                    return "neutral";
            }
        }

        private static string LanguageToString(Language language)
        {
            // Blank and any unlisted member both produce the empty string; StringToLanguage has no
            // case for it but still returns Blank through its default.
            switch (language)
            {
                case Language.German:
                    return "de";
                case Language.English:
                    return "en";
                case Language.Blank:
                    return "";
                case Language.French:
                    return "fr";
                case Language.Spanish:
                    return "es";
                default:
                    return "";
            }
        }

        public static Language StringToLanguage(string s)
        {
            // The comparison is exact, so "unknown" and any unrecognised code, including other
            // casing such as "DE", give Blank.
            switch (s)
            {
                case "unknown":
                    return Language.Blank;
                case "de":
                    return Language.German;
                case "en":
                    return Language.English;
                case "fr":
                    return Language.French;
                case "es":
                    return Language.Spanish;
                default:
                    return Language.Blank;
            }
        }

        public static Rating StringToRating(string s)
        {
            switch (s)
            {
                case "bad":
                    return Rating.Bad;
                case "neutral":
                    return Rating.NotSet;
                case "good":
                    return Rating.Good;
                default:
                    return Rating.NotSet;
            }
        }
    }
}
