/*
 * Keeps one FIFO queue for each value of the enum, all created in the constructor, with every
 * access under one lock. Dequeue scans the values in Enum.GetValues order, which sorts by
 * underlying value, and takes from the first non-empty queue, so lower enum values come out first.
 * When every queue is empty it returns null, since TData is a reference type.
 */
using System;
using System.Collections.Generic;

namespace Selberex.Util
{
    public class PriorityQueue<TPriorityEnum, TData> where TData : class
    {
        private readonly object _lockObject;

        private readonly SortedDictionary<TPriorityEnum, Queue<TData>> _sortedDictionary =
            new SortedDictionary<TPriorityEnum, Queue<TData>>();

        public PriorityQueue()
        {
            _lockObject = new object();
            // Every defined enum value gets a queue here, so Enqueue and Dequeue find a key for
            // any defined priority.
            foreach (TPriorityEnum value in Enum.GetValues(typeof (TPriorityEnum)))
            {
                _sortedDictionary.Add(value, new Queue<TData>());
            }
        }

        public void Enqueue(TPriorityEnum priority, TData data)
        {
            lock (_lockObject)
            {
                _sortedDictionary[priority].Enqueue(data);
            }
        }

        public TData Dequeue()
        {
            lock (_lockObject)
            {
                foreach (TPriorityEnum prio in Enum.GetValues(typeof (TPriorityEnum)))
                {
                    Queue<TData> queue = _sortedDictionary[prio];
                    if (queue.Count > 0)
                    {
                        return queue.Dequeue();
                    }
                }
                return default(TData);
            }
        }
    }
}
