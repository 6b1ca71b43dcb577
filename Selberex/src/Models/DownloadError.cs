/*
 * Describes a download failure by its numeric value, a message, a context stage, a category,
 * whether it can resume and extra details. FromResult builds an instance from a keyed result
 * object, and ErrorDescription and DetailMessage turn it into localized text. Value 600 takes
 * precedence over the context in both texts.
 */
using Selberex.Resources;

namespace Selberex.Models
{
    public class DownloadError
    {
        public enum ErrorContext
        {
            None,
            ResolveFiles,
            ResolveMessageIds,
            Download,
            Repair,
            Extract,
        }

        // ReSharper disable once InconsistentNaming
        public const int ErrorValuePasswordMightBeRequired = 600;

        public int Value { get; set; }
        public string Message { get; set; }
        public ErrorContext Context { get; set; }
        public string Category { get; set; }
        public bool CanResume { get; set; }
        public string AdditionalDetails { get; set; }

        public string ErrorDescription
        {
            get
            {
                if (Value == ErrorValuePasswordMightBeRequired)
                    return Strings.DownloadError_ErrorDescription_ProbablyRequiresPassword;

                // Both resolve stages share the "preparing" text. None, and any number outside the
                // enum, falls to the default.
                switch (Context)
                {
                    case ErrorContext.ResolveFiles:
                    case ErrorContext.ResolveMessageIds:
                        return Strings.DownloadError_ErrorDescription_ErrorWhilePreparing;

                    case ErrorContext.Download:
                        return Strings.DownloadError_ErrorDescription_ErrorWhileDownloading;

                    case ErrorContext.Extract:
                        return Strings.DownloadError_ErrorDescription_ErrorWhileExtracting;

                    case ErrorContext.Repair:
                        return Strings.DownloadError_ErrorDescription_ErrorWhileRepairing;

                    default:
                        return Strings.DownloadError_ErrorDescription_ErrorOnDownload;
                }
            }
        }

        /// <summary>
        /// Reads each field by string key through the dynamic indexer. The context arrives as a
        /// number and is cast to the enum without a range check, so unknown numbers still produce
        /// an instance.
        /// </summary>
        public static DownloadError FromResult(dynamic result)
        {
            return new DownloadError
            {
                CanResume = result["can_resume"],
                Category = result["category"],
                Context = (ErrorContext) result["context"],
                Message = result["message"],
                Value = result["value"],
                AdditionalDetails = result["additional_details"]
            };
        }

        /// <summary>
        /// For example, Context Download with Message "timeout" yields the download description,
        /// then ": timeout".
        /// </summary>
        public string DetailMessage()
        {
            if (Value == ErrorValuePasswordMightBeRequired)
                return AdditionalDetails;

            return ErrorDescription + ": " + Message;
        }
    }
}
