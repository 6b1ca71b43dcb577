using System.Collections.Generic;
using Selberex.Util;

namespace Selberex.Protocol
{
    /// <summary>
    /// Global scheduler that can start, prioritize and run multiple protocol http requests simultaneously.
    /// </summary>
    public class ProtocolScheduler
    {
        /// <summary>
        /// Max concurrent HTTP requests.
        /// </summary>
        private const int MaxConcurrentRequests = 6;

        private static readonly ProtocolScheduler _defaultProtocolScheduler = new ProtocolScheduler();

        /// <summary>
        /// Global instance
        /// </summary>
        public static ProtocolScheduler Instance
        {
            get
            {
                // Created once by the static initializer, so every thread gets the same instance.
                return _defaultProtocolScheduler;
            }
        }

        private readonly object _lockObject = new object();

        private readonly Selberex.Util.PriorityQueue<ProtocolRequest.RequestPriority, ProtocolConnection> _priorityQueue = new Selberex.Util.PriorityQueue<ProtocolRequest.RequestPriority, ProtocolConnection>();
        private readonly IList<ProtocolConnection> _runningRequests = new List<ProtocolConnection>();

        /// <summary>
        /// Places a priority and connections on a queue for processing.
        /// </summary>
        /// <param name="priority">A protocol priority.</param>
        /// <param name="connection">The protocol connection to process.</param>
        public void Enqueue(ProtocolRequest.RequestPriority priority, ProtocolConnection connection)
        {
            // Enqueue and MaybeStart take the same lock; the nested lock inside MaybeStart is
            // re-entrant for the same thread.
            lock ((_lockObject))
            {
                _priorityQueue.Enqueue(priority, connection);

                MaybeStart();
            }
        }

        /// <summary>
        /// Tries to start as many running protocol requests
        /// as possible.
        /// </summary>
        private void MaybeStart()
        {
            lock (_lockObject)
            {
                // Dispatch as many pending queue items as possible while staying under maximum
                while (_runningRequests.Count < MaxConcurrentRequests)
                {
                    // Dequeue is expected to return null when the queue is empty, which ends
                    // dispatching.
                    var connection = _priorityQueue.Dequeue();
                    
                    if (connection == null)
                    {
                        // done
                        return;
                    }

                    // Start running the next bestcandidate and move it 
                    // to our dictionary of to  monitor requests.
                    _runningRequests.Add(connection);

                    connection.StartRequest(ConnectionFinished);
                }
            }
        }

        /// <summary>
        /// Invoked when connection has finished processing. Schedules
        /// another task.
        /// </summary>
        private void ConnectionFinished(ProtocolConnection connection)
        {
            lock (_lockObject)
            {
                // Freeing a slot and calling MaybeStart again keeps up to MaxConcurrentRequests
                // connections running while work is queued.
                _runningRequests.Remove(connection);

                MaybeStart();
            }
        }
    }
}
