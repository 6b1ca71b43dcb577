/*
 * Sends one protocol request as an HTTP POST and reports the outcome through callbacks.
 * QueueRequest prepares the web request and hands the connection to the configured scheduler by
 * priority. The scheduler later calls StartRequest, which arms a timeout timer and runs
 * GetRequestStreamCallback and then GetResponseCallback on pool threads. Each end of that chain
 * disposes the timer and signals done, while result delegates are posted to the dispatcher of the
 * thread that queued the request.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Selberex.Messages;
using log4net;
using Selberex.Resources;

namespace Selberex.Protocol
{
    public class ProtocolConnection
    {
        public delegate void SuccessDelegate(ProtocolResponse response);

        /// <summary>
        /// Signalled on the worker thread whenever the request ends, including after Cancel, so the
        /// caller of StartRequest can release its slot.
        /// </summary>
        public delegate void DoneDelegate(ProtocolConnection connection);

        /// <summary>
        /// Only StatusError passes the parsed response; the other error kinds pass null.
        /// </summary>
        public delegate void FailureDelegate(ProtocolConnectionError error, string message, ProtocolResponse response);

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ProtocolConnection));

        private readonly IConnectionConfiguration _configuration;
        private readonly IRequestGenerator _generator;
        private readonly IRequestParser _parser;

        /// <summary>
        /// Set by Cancel and read once per async step, so a step already in progress still runs to
        /// its end.
        /// </summary>
        private bool _cancel;
        private Dispatcher _dispatcher;
        private DoneDelegate _doneCallback;
        private FailureDelegate _failureDelegate;

        private ProtocolRequest _request;
        private SuccessDelegate _successDelegate;
        /// <summary>
        /// One-shot timer that aborts the web request after _timeout ms; every completion path
        /// disposes it.
        /// </summary>
        private Timer _timeoutTimer;
        private HttpWebRequest _webRequest;
        private int _timeout;

        public ProtocolConnection(IConnectionConfiguration configuration, IRequestGenerator generator, IRequestParser parser)
        {
            _configuration = configuration;
            _generator = generator;
            _parser = parser;
        }

        /// <summary>
        /// Overwrites any earlier request state, so one instance handles one request at a time. The
        /// default timeout is 5 * 60 * 1000 = 300000 ms, and nothing is sent until the scheduler
        /// starts the request.
        /// </summary>
        public void QueueRequest(ProtocolRequest request, SuccessDelegate successDelegate = null,
                                 FailureDelegate failureDelegate = null, int timeout = 5 * 60 * 1000)
        {
            _request = request;
            _failureDelegate = failureDelegate;
            _successDelegate = successDelegate;
            // Captured on the calling thread so that result delegates later run there instead of
            // on the thread-pool threads that finish the async steps.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _timeout = timeout;
            // Service resolves against BaseUrl by URI rules: a base path without a trailing slash
            // loses its last segment, so base path a/b plus service c gives a/c.
            _webRequest = (HttpWebRequest)WebRequest.Create(new Uri(_configuration.BaseUrl, request.Service));
            _webRequest.Method = "POST";
            // Skips the Expect: 100-continue handshake; this setting belongs to the service point
            // shared by requests to the same host.
            _webRequest.ServicePoint.Expect100Continue = false;
            // Timeout applies only to synchronous calls; the asynchronous Begin calls used here
            // rely on the timer in StartRequest instead.
            _webRequest.Timeout = timeout;
            _webRequest.ReadWriteTimeout = timeout;
            _configuration.Scheduler.Enqueue(request.Priority, this);
        }

        /// <summary>
        /// On timeout the abort makes the pending End call throw a WebException, which is reported
        /// as LocalException; the period of -1 keeps the timer from repeating.
        /// </summary>
        internal void StartRequest(DoneDelegate doneCallback)
        {
            _doneCallback = doneCallback;
            _timeoutTimer = new Timer(d =>
            {
                _webRequest.Abort();
            }, null, TimeSpan.FromMilliseconds(_timeout), TimeSpan.FromMilliseconds(-1));
            _webRequest.BeginGetRequestStream(GetRequestStreamCallback, null);
            Logger.DebugFormat("Starting request {0}", _webRequest.RequestUri);
        }

        /// <summary>
        /// Posts the delegate asynchronously but signals done at once on this thread, so done runs
        /// before the failure delegate.
        /// </summary>
        private void CallFailureDelegate(ProtocolConnectionError error, string message, ProtocolResponse response)
        {
            _timeoutTimer.Dispose();
            Logger.DebugFormat("Request {0} failed: {1} {2} {3}", _webRequest.RequestUri, 
                error, message, response != null ? response.Status.ToString() : "");
            if (_failureDelegate != null)
            {
                _dispatcher.BeginInvoke(new Action(() =>
                {
                    // Checked again when the posted action runs, because Cancel may have cleared
                    // the field in between.
                    if (_failureDelegate != null)
                    {
                        _failureDelegate(error, message, response);
                    }
                }));
            }
            if (_doneCallback != null)
            {
                _doneCallback(this);
            }
        }

        private void CallSuccessDelegate(ProtocolResponse response)
        {
            _timeoutTimer.Dispose();
            Logger.DebugFormat("Request {0} success.", _webRequest.RequestUri);
            if (_successDelegate != null)
            {
                _dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_successDelegate != null)
                    {
                        _successDelegate(response);
                    }
                }));
            }
            if (_doneCallback != null)
            {
                _doneCallback(this);
            }
        }

        /// <summary>
        /// Stops the timer and signals done without posting any result delegate.
        /// </summary>
        private void CallDoneAfterCancel()
        {
            _timeoutTimer.Dispose();
            if (_doneCallback != null)
            {
                _doneCallback(this);
            }
        }

        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                using (var postStream = _webRequest.EndGetRequestStream(asynchronousResult))
                {
                    // After Cancel neither callback is called, but done is still signalled so the
                    // scheduler frees the slot.
                    if (_cancel)
                    {
                        CallDoneAfterCancel();
                        return;
                    }

                    // The body, including the access token, is generated only once the stream is
                    // ready, not at queue time.
                    byte[] data = _generator.GenerateRequest(_request, _configuration.AccessToken);
                    postStream.Write(data, 0, data.Length);
                    postStream.Close();

                    _webRequest.BeginGetResponse(GetResponseCallback, null);
                }
            }
            catch (WebException e)
            {
                CallFailureDelegate(ProtocolConnectionError.LocalException, e.ToString(), null);
            }
        }

        /// <summary>
        /// Checks cancellation, HTTP 200, the parse result and the protocol status in that order,
        /// and fails at the first check that does not hold.
        /// </summary>
        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                using (var response = (HttpWebResponse) _webRequest.EndGetResponse(asynchronousResult))
                {
                    // Same as above: a cancelled request ends with only done signalled.
                    if (_cancel)
                    {
                        CallDoneAfterCancel();
                        return;
                    }

                    // Error statuses such as 404 or 500 normally arrive as a WebException, so this
                    // branch sees other non-200 codes such as 204.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        CallFailureDelegate(ProtocolConnectionError.HttpStatusCodeError,
                                            string.Format(Strings.ProtocolConnection_InvalidStatusCode,
                                                          response.StatusCode), null);
                        return;
                    }

                    ProtocolResponse protocolResponse = _parser.ParseResponse(response.GetResponseStream());
                    if (protocolResponse == null)
                    {
                        CallFailureDelegate(ProtocolConnectionError.ParseResponseError,
                                            Strings.ProtocolConnection_InvalidResponse, null);
                        return;
                    }

                    if (protocolResponse.Status != ProtocolResponse.ProtocolStatus.Success)
                    {
                        CallFailureDelegate(ProtocolConnectionError.StatusError, protocolResponse.ErrorMessage,
                                            protocolResponse);

                        // These two statuses sign the user out and ask for login again, after the
                        // request's own failure callback has been queued. LoggedOutMessage goes
                        // first: the session ends on the login page, and NeedAuthMessage then finds
                        // no signed-in user, so a poll that keeps failing opens no stack of dialogs.
                        if (protocolResponse.Status == ProtocolResponse.ProtocolStatus.AuthorizationFailure ||
                            protocolResponse.Status == ProtocolResponse.ProtocolStatus.NoCurrentUserSet)
                        {
                            // Invoke, unlike the BeginInvoke in CallFailureDelegate, blocks this
                            // worker thread until both messages have been sent.
                            _dispatcher.Invoke(new Action(() =>
                            {
                                Messenger.Default.Send(new LoggedOutMessage());
                                Messenger.Default.Send(new NeedAuthMessage());
                            }));
                        }
                        return;
                    }

                    CallSuccessDelegate(protocolResponse);
                }
            }
            catch (WebException e)
            {
                // An HTTP error status comes with a response, closed here to free its connection.
                if (e.Response != null)
                {
                    e.Response.Close();
                }
                CallFailureDelegate(ProtocolConnectionError.LocalException, e.ToString(), null);
            }
        }

        /// <summary>
        /// Marks the connection and clears both delegates, so results already posted but not yet
        /// run are dropped too. A WebException after Cancel still signals done but calls no
        /// delegate.
        /// </summary>
        public void Cancel()
        {
            _cancel = true;
            _failureDelegate = null;
            _successDelegate = null;
        }

        #region Nested type: ProtocolConnectionError

        public enum ProtocolConnectionError
        {
            HttpStatusCodeError = 0,
            ParseResponseError,
            StatusError,
            LocalException
        }

        #endregion
    }
}
