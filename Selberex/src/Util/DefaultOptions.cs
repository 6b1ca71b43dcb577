/*
 * Supplies rating and language choices as image-and-string Option pairs taken from application
 * resources, and converts between the Rating and Language enums and the same string keys. The
 * Option strings are exactly the keys that RatingFromString and LanguageFromString accept, which
 * ties the two halves together. Every getter builds new Option objects on each access and needs
 * Application.Current with the named resources loaded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using Selberex.Rating;
using RatingControl;

namespace Selberex.Util
{
    public class DefaultOptions
    {
        /// <summary>
        /// The order is Bad, NotSet, Good; each resource must be a BitmapSource or the cast throws.
        /// </summary>
        public static List<Option> DefaultRatingOptions {
            get {
                return new List<Option> {
                                new Option((BitmapSource) Application.Current.Resources["RatingBad"], "Bad"),
                                   new Option((BitmapSource) Application.Current.Resources["RatingNotSet"], "NotSet"),
                                new Option((BitmapSource) Application.Current.Resources["RatingGood"], "Good"),

                           };    

            }
        }

        /// <summary>
        /// A new instance is returned each time, so it is not reference-equal to the NotSet entry
        /// in DefaultRatingOptions.
        /// </summary>
        public static Option DefaultRatingOption {
            get {
                return new Option((BitmapSource) Application.Current.Resources["RatingNotSet"], "NotSet");
            }
        }

        public static IList<Option> DefaultLanguageOptions {
            get {
                return new List<Option> {
                    new Option((BitmapSource)Application.Current.Resources["FlagBlank"], "blank"),
                    new Option((BitmapSource)Application.Current.Resources["FlagEn"], "en"),
                    new Option((BitmapSource)Application.Current.Resources["FlagDe"], "de"),
                    new Option((BitmapSource)Application.Current.Resources["FlagFr"], "fr"),
                    new Option((BitmapSource)Application.Current.Resources["FlagEs"], "es"), 
                };
            }
        }
        
        public static Option DefaultLanguageOption {
            get {
                return new Option((BitmapSource)Application.Current.Resources["FlagBlank"], "blank");
            }
        }

        /// <summary>
        /// Matching is case-sensitive, and unknown or null input falls back to NotSet; for example,
        /// "good" returns NotSet.
        /// </summary>
        public static Rating.Rating RatingFromString(string s) {
            switch (s) {
                case "Bad":
                    return Rating.Rating.Bad;
                case "NotSet":
                    return Rating.Rating.NotSet;
                case "Good":
                    return Rating.Rating.Good;
                default:
                    return Rating.Rating.NotSet;
            }
        }

        /// <summary>
        /// For the three named members, RatingFromString(RatingToString(r)) returns r again.
        /// </summary>
        public static string RatingToString(Rating.Rating rating) {
            switch (rating) {
                case Rating.Rating.Bad:
                    return "Bad";
                case Rating.Rating.NotSet:
                    return "NotSet";
                case Rating.Rating.Good:
                    return "Good";
                default:
                    return "NotSet";
            }
        }

        /// <summary>
        /// Case-sensitive, so "EN" or null maps to Blank.
        /// </summary>
        public static Rating.Language LanguageFromString(string s) {
            switch(s) {
                case "blank":
                    return Rating.Language.Blank;
                case "en":
                    return Rating.Language.English;
                case "de":
                    return Rating.Language.German;
                case "fr":
                    return Rating.Language.French;
                case "es":
                    return Rating.Language.Spanish;
                default:
                    return Rating.Language.Blank;
            }
        }

        /// <summary>
        /// The default case turns any value outside the five named members into "blank".
        /// </summary>
        public static string LanguageToString(Rating.Language l) {
            switch (l) {
                case Rating.Language.English:
                    return "en";
                case Rating.Language.Blank:
                    return "blank";
                case Rating.Language.German:
                    return "de";
                case Rating.Language.Spanish:
                    return "es";
                case Rating.Language.French:
                    return "fr";
                default:
                    return "blank";
            }
        }
    }
}
