/*
 * Checks that replies read through JsonRequestParser become Download and SmartSearch models, and
 * that a download's progress text joins its rate and its time left. Parse wraps a response body in
 * a status envelope and returns the parser's Parameter dictionary. ParseDownload uses it to build
 * a one-item download list whose calls differ only in run status and transferred bytes, so two
 * calls give an earlier and a later view of the same download. The download tests then check field
 * mapping, equality between those two views, the change notifications of CopyFrom, and that the
 * private merge in DownloadStatus keeps the listed object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Selberex.Protocol;
using Selberex.Util;
using Xunit;

namespace Selberex.Tests
{
    using Download = Selberex.Models.Download;

    public class ModelsTests
    {
        /// <summary>
        /// Puts the given JSON as the value of response beside a status object holding status 0 and
        /// a null error message, then returns the Parameter dictionary the parser builds from those
        /// UTF-8 bytes.
        /// </summary>
        private static IDictionary<string, dynamic> Parse(string response)
        {
            var body = "{\"status\":{\"status\":0,\"error_message\":null},\"response\":" + response + "}";
            return new JsonRequestParser().ParseResponse(new MemoryStream(Encoding.UTF8.GetBytes(body))).Parameter;
        }

        // As DownloadStatus reads a request_download_status reply.
        private static Download ParseDownload(int runStatus, long transferred)
        {
            // Only run_status and transferred_size_bytes vary; id stays 7. The doubled backslashes
            // in the C# literal become escaped backslashes in the JSON, which parse back to single
            // ones, as the C:\dl\Movie assertion expects.
            var parameter = Parse("{\"stop_reason\":0,\"downloads\":[{\"id\":7,\"name\":\"Movie\",\"run_status\":" + runStatus +
                ",\"status\":2,\"post_processing_status\":0,\"priority\":false,\"is_in_temp\":true," +
                "\"total_size_bytes\":1000,\"transferred_size_bytes\":" + transferred + ",\"speed_bytes_per_second\":100," +
                "\"repair_progress\":0,\"extract_progress\":0.5,\"download_directory\":\"C:\\\\dl\\\\Movie\"," +
                "\"download_source\":\"download_source_index_filegroup\",\"download_source_id\":\"123\"," +
                "\"error\":{\"can_resume\":false,\"category\":\"\",\"context\":0,\"message\":\"\",\"value\":0,\"additional_details\":null}}]}");
            // Returns the model for the first and only item; the null after the loop is reached
            // only when downloads is empty.
            foreach (var item in parameter["downloads"])
                return Download.FromResponse(item);
            return null;
        }

        [Fact]
        public void DownloadsItemIsReadAndAFreshCopyUpdatesTheListedOne()
        {
            var listed = ParseDownload(1, 250);
            Assert.Equal(7, listed.Id);
            // run_status 1 is expected to read as Running, and status 2 as Download.
            Assert.Equal(Download.RunState.Running, listed.RunStatus);
            Assert.Equal(Download.State.Download, listed.Status);
            Assert.True(listed.IsInTemp);
            Assert.Equal(250, listed.TransferredSizeBytes);
            Assert.Equal(0.5, listed.ExtractProgress);
            Assert.Equal(@"C:\dl\Movie", listed.DownloadDirectory);
            Assert.Equal("123", listed.DownloadSourceId);
            Assert.Equal(0, listed.Error.Value);

            // Same id, now with run_status 3 and all 1000 of 1000 bytes transferred, standing for
            // a later poll.
            var update = ParseDownload(3, 1000);
            var queue = new List<Download> { listed };
            // IndexOf goes through Equals, so this asserts that two downloads differing only in
            // run status and transferred bytes count as equal; that is how a fresh copy finds the
            // listed one.
            Assert.Equal(0, queue.IndexOf(update));

            var changed = new List<string>();
            // Subscribing before CopyFrom records the name of each property it reports as changed.
            listed.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
            listed.CopyFrom(update);
            Assert.Contains("RunStatus", changed);
            Assert.Contains("TransferredSizeBytes", changed);
            // run_status 3 is expected to read as Finished.
            Assert.Equal(Download.RunState.Finished, listed.RunStatus);
            Assert.Equal(1000, listed.TransferredSizeBytes);
        }

        [Fact]
        public void AFinishedDownloadKeepsItsListedInstance()
        {
            var status = new Selberex.Download.DownloadStatus();
            var listed = ParseDownload(1, 250);
            status.Downloads.Add(listed);

            // As OnRequestDownloadStatus merges a known download; its polling needs a WPF timer.
            typeof(Selberex.Download.DownloadStatus).GetMethod("UpdateDownloadWithDownload", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(status, new object[] { ParseDownload(3, 1000) });

            // Assert.Single fails unless exactly one download remains, and Assert.Same requires it
            // to be the original object rather than the update passed to the merge.
            Assert.Same(listed, Assert.Single(status.Downloads));
            Assert.Equal(Download.RunState.Finished, listed.RunStatus);
        }

        [Fact]
        public void SmartSearchIsReadFromWhatAddOrReplaceSent()
        {
            // ui_hints arrives as a JSON string that itself holds JSON; the escaped quotes parse
            // back to plain ones, so UIHints is expected as the raw inner text rather than as
            // parsed objects.
            var smartSearch = Selberex.SmartSearch.SmartSearch.FromRawResponse(Parse(
                "{\"id\":5,\"name\":\"HD\",\"query\":\"nature\",\"language\":\"en\",\"media_type\":\"video\"," +
                "\"search_predicates\":[{\"type\":\"from\",\"from\":51200,\"key\":\"size_kb\"}]," +
                "\"ui_hints\":\"[{\\\"PredicateName\\\":\\\"size\\\"}]\"}"));
            Assert.Equal(5, smartSearch.Id);
            Assert.Equal("HD", smartSearch.Name);
            Assert.Equal("nature", smartSearch.Query);
            Assert.Equal("en", smartSearch.Language);
            Assert.Equal("video", smartSearch.MediaType);
            Assert.Equal("size_kb", smartSearch.SearchPredicates[0]["key"]);
            // The L suffix makes the test expect the value boxed as a long; a boxed int 51200
            // would not compare equal.
            Assert.Equal(51200L, smartSearch.SearchPredicates[0]["from"]);
            Assert.Equal("[{\"PredicateName\":\"size\"}]", smartSearch.UIHints);

            // add_or_replace leaves the unset keys out.
            var plain = Selberex.SmartSearch.SmartSearch.FromRawResponse(Parse(
                "{\"id\":6,\"name\":\"n\",\"query\":\"q\",\"language\":\"de\"}"));
            // Keys left out of the reply are expected to come back as null rather than make
            // FromRawResponse fail.
            Assert.Null(plain.MediaType);
            Assert.Null(plain.SearchPredicates);
            Assert.Null(plain.UIHints);
        }

        [Fact]
        public void DownloadProgressShowsTheRateAndTheTimeLeft()
        {
            // Worked example: 1300 − 700 = 600 MB remain, and at 2 MB per second that takes 300
            // seconds, the five minutes the expected text uses.
            const long mb = 1024 * 1024;
            var download = new Download
            {
                RunStatus = Download.RunState.Running,
                Status = Download.State.Download,
                TotalSizeBytes = 1300 * mb,
                TransferredSizeBytes = 700 * mb,
                SpeedBytesPerSecond = 2 * mb
            };

            // The expected text is built with the same Time formatters, so this checks the rate,
            // the separator and the time-left calculation, not the formatting itself.
            Assert.Equal(Time.FormatSizePerSecond(2 * mb) + ", " +
                         Time.FormatTimeDuration(TimeSpan.FromMinutes(5), FormatMode.FormatModeShort),
                download.FormatDownloadProgress(mode: FormatMode.FormatModeShort));
        }
    }
}
