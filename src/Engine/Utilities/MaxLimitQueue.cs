using System.Collections.Generic;

namespace Engine.Utilities
{
    /// <summary>
    /// A first-in first-out queue that drops its oldest entries to stay within Limit.
    /// </summary>
    public class MaxLimitQueue<T>
    {
        public MaxLimitQueue(int max)
        {
            Limit = max;
            LimitedQueue = new List<T>();
        }

        public int Limit { get; set; }

        /// <summary>
        /// The entries, oldest first.
        /// </summary>
        public List<T> LimitedQueue { get; private set; }

        public IEnumerable<T> Queue
        {
            get { return LimitedQueue; }
        }

        public void Enqueue(T item)
        {
            LimitedQueue.Add(item);
            if (LimitedQueue.Count > Limit)
            {
                LimitedQueue.RemoveRange(0, LimitedQueue.Count - Limit);
            }
        }

        public void Clear()
        {
            LimitedQueue.Clear();
        }

        public bool isEmpty()
        {
            return LimitedQueue.Count == 0;
        }
    }
}
