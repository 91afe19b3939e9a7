using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace TubeSaver.Models
{
    /// <summary>
    /// Keeps the newest items only; safe to fill from the timer thread while the UI reads it.
    /// </summary>
    public class FixedSizeQueue<T> : IEnumerable<T>
    {
        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();
        private readonly int _size;

        public FixedSizeQueue(int size)
        {
            _size = size;
        }

        public int Count
        {
            get { return _queue.Count; }
        }

        public void Enqueue(T item)
        {
            _queue.Enqueue(item);
            T dropped;
            while (_queue.Count > _size && _queue.TryDequeue(out dropped))
            {
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _queue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
