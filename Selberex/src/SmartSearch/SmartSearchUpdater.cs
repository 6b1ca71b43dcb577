namespace Selberex.SmartSearch {
    using System;
    using System.Collections.Generic;

    using System.Linq;
    using log4net;
    using Selberex.Protocol;
    using Ninject;

    /// <summary>
    /// Sends requests to web server for updating smart searches
    /// </summary>
    internal class SmartSearchUpdater {
        #region Class members

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SmartSearchUpdater));

        /// <summary>
        /// Kernel for dependency injection
        /// </summary>
        private readonly IKernel _kernel;

        /// <summary>
        /// Will be invoked when a smart search has processed. Containes number of matches
        /// </summary>
        public delegate void SmartSearchUpdatedHandler(object sender, SmartSearchUpdatedEventArgs e);

        /// <summary>
        /// Will be invoked when a smart search has processed. Containes number of matches
        /// </summary>
        public event SmartSearchUpdatedHandler SmartSearchUpdated;

        /// <summary>
        /// Will be invoked when updating done
        /// </summary>
        public event EventHandler UpdatingDone;

        /// <summary>
        /// List containing ids for all smart searches to update
        /// </summary>
        readonly IList<int> _smartSearchIds;

        /// <summary>
        /// Used to cancel an ongoing update
        /// </summary>
        private bool _cancel;

        /// <summary>
        /// Link between this app and the web service
        /// </summary>
        private ProtocolConnection _connection;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="kernel">A ninject kernel for dependency injection</param>
        /// <param name="smartSearchIds">Smart search id's to check</param>
        public SmartSearchUpdater(IKernel kernel, IEnumerable<int> smartSearchIds) {
            _kernel = kernel;
            // The ids are copied into a private list, so later changes to the caller's sequence do
            // not affect the queue, and ids are consumed from the front.
            _smartSearchIds = smartSearchIds.ToList();
        }

        /// <summary>
        /// Starts updating the list of smart searches
        /// </summary>
        public void Start() {
            UpdateNext();
        }

        /// <summary>
        /// Updates the next smart search in the list
        /// </summary>
        private void UpdateNext() {
            // After Cancel no further request is queued and UpdatingDone is not raised, even when
            // a callback for the cancelled request still arrives.
            if (_cancel) {
                return;
            }

            // If no more smart searches
            if (_smartSearchIds.Count == 0) {
                OnUpdatingDone();
                return;
            }

            // Ids are taken in their original order, one request at a time; the next one is only
            // sent from the callback of the previous.
            var smartSearchId = _smartSearchIds[0];

            // Remove current
            _smartSearchIds.RemoveAt(0);

            // A new connection is resolved for each request and kept so that Cancel can reach the
            // one in flight.
            _connection = _kernel.Get<ProtocolConnection>();
            var parameter = new Dictionary<string, object> { { "id", smartSearchId } };
            // The timeout is 5 * 60 * 1000 = 300000 ms, five minutes per smart search.
            _connection.QueueRequest(
                new ProtocolRequest("smart_search", "update_smart_search", parameter,
                                    ProtocolRequest.RequestPriority.PriorityNormal),
                (response) => OnUpdateRequestDone(response, smartSearchId),
                (error, s, arg3) => OnUpdateRequestFailure(error, s, arg3, smartSearchId),
                5 * 60 * 1000);
        }

        /// <summary>
        /// A smart search has failed updating
        /// </summary>
        /// <param name="errorType">Error type</param>
        /// <param name="message">Message</param>
        /// <param name="response">Protocol response</param>
        /// <param name="smartSearchId">Smart search id used for the request</param>
        private void OnUpdateRequestFailure(ProtocolConnection.ProtocolConnectionError errorType, string message, ProtocolResponse response, int smartSearchId) {
            // A failed id is logged and skipped; it is not retried, and no SmartSearchUpdated is
            // raised for it.
            _connection = null;

            Logger.ErrorFormat("Couldn't update smart search {0}: {1}", smartSearchId, message);

            // Update next
            UpdateNext();
        }

        /// <summary>
        /// A smart search has finished updating
        /// </summary>
        /// <param name="response">Protocol response</param>
        /// <param name="smartSearchId">Smart search id used for the request</param>
        private void OnUpdateRequestDone(ProtocolResponse response, int smartSearchId) {
            _connection = null;

            // The cast assumes the response carries "new_filegroups" boxed as an int; a missing
            // key or another numeric type throws here and stops the chain before UpdateNext.
            var newFilegroupsCount = (int)response.Parameter["new_filegroups"];

            Logger.InfoFormat("Updated smart search {0}: {1}", smartSearchId, newFilegroupsCount);

            // Observers are notified before the next request is queued, so events arrive in the
            // same order as the ids.
            OnSmartSearchUpdated(new SmartSearchUpdatedEventArgs(smartSearchId, newFilegroupsCount));

            // Update next
            UpdateNext();
        }

        /// <summary>
        /// Stop updating. Cancels the ongoing request.
        /// </summary>
        public void Cancel() {
            // Cancelling the connection is done before setting the flag; either way the flag makes
            // any late callback end at the check in UpdateNext.
            if (_connection != null) {
                _connection.Cancel();
                _connection = null;
            }

            _cancel = true;
        }

        /// <summary>
        /// Notifies observers of the SmartSearchUpdated event
        /// </summary>
        /// <param name="e">Event args</param>
        private void OnSmartSearchUpdated(SmartSearchUpdatedEventArgs e) {

            // Copying the delegate first avoids a null call if the last subscriber detaches
            // between the check and the invoke.
            var handler = SmartSearchUpdated;
            if (handler != null) {
                handler(this, e);
            }
        }

        /// <summary>
        /// Notifies observers of the UpdatingDone event
        /// </summary>
        private void OnUpdatingDone() {

            var handler = UpdatingDone;
            if (handler != null) {
                handler(this, new EventArgs());
            }
        }
    }

    /// <summary>
    /// Used when notifying observers of a smart search is updated
    /// </summary>
    internal class SmartSearchUpdatedEventArgs : EventArgs {

        /// <summary>
        /// Smart search id that has finished updating
        /// </summary>
        public int SmartSearchId { get; set; }

        /// <summary>
        /// Number of new filegroups
        /// </summary>
        public int NewFilegroupsCount { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="smartSearchId">Smart search id on the web server</param>
        /// <param name="newFilegroupsCount">Number of new filegroups</param>
        public SmartSearchUpdatedEventArgs(int smartSearchId, int newFilegroupsCount) {
            SmartSearchId = smartSearchId;
            NewFilegroupsCount = newFilegroupsCount;
        }
    }
}
