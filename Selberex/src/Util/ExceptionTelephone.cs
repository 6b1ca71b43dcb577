using System;
using System.Net.Http;
using System.Text;
using log4net;

namespace Selberex.Util
{
    /// <summary>
    /// Logs a caught exception and posts it as plain text to the error-report URL the daemon
    /// gave, if it gave one.
    /// </summary>
    sealed class ExceptionTelephone
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (ExceptionTelephone));
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Runs on whatever thread the exception came from, often while the process is ending,
        /// so the report is sent synchronously.
        /// </summary>
        public void Handle(ExceptionInfo info)
        {
            Logger.Error(string.Format("Unhandled exception, caught {0} times", info.CatchCount), info.Exception);

            var url = Preferences.Preferences.Instance.ErrorReportUrl;
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            var text = new StringBuilder();
            text.AppendLine(info.Exception.GetType().FullName + ": " + info.Exception.Message);
            text.AppendLine(string.Format("Caught {0} times, first {1:o}, last {2:o}", info.CatchCount, info.FirstSeen, info.LastSeen));
            foreach (var stackFrame in info.StackFrames)
            {
                // A null frame separates an inner exception from its outer one.
                text.AppendLine(stackFrame == null ? "--- outer exception ---" : stackFrame.ToString());
            }

            // A failed report must not throw from the unhandled-exception handler.
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url)
                                  {
                                      Content = new StringContent(text.ToString(), Encoding.UTF8, "text/plain")
                                  };
                Client.Send(request).Dispose();
            }
            catch (Exception ex)
            {
                Logger.Warn("Couldn't send the error report.", ex);
            }
        }
    }
}
