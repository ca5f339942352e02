/*
 * Keeps the latest items up to a fixed capacity; each member locks the item array so start and
 * count change together.
 */
namespace ePerformance.Library
{
    /// <summary>
    /// A fixed-capacity buffer: Add overwrites the oldest item when full; index 0 is the oldest.
    /// </summary>
    public class CircularBuffer<T>
    {
        private readonly T[] items;
        private int start;
        private int count;

        public CircularBuffer(int capacity)
        {
            items = new T[capacity];
        }

        public int Count
        {
            get { lock (items) { return count; } }
        }

        public T this[int index]
        {
            get { lock (items) { return items[(start + index) % items.Length]; } }
        }

        public void Add(T item)
        {
            lock (items)
            {
                // The free slot follows the newest item; with capacity 3, start 1 and count 3,
                // index (1+3)%3 = 1 overwrites the oldest, then start moves to 2.
                items[(start + count) % items.Length] = item;
                if (count < items.Length)
                    count++;
                else
                    start = (start + 1) % items.Length;
            }
        }

        public void Reset()
        {
            lock (items)
            {
                start = count = 0;
            }
        }
    }
}
