using System.Collections.Generic;

namespace Fenratro.Search
{
    /// <summary>
    /// A queue that hands out the item of the lowest priority first (a binary heap); items of equal
    /// priority come out in the order they went in.
    /// </summary>
    public class PriorityQueue<T>
    {
        private struct Entry
        {
            public T item;
            public int priority;
            public long order;
        }

        private readonly List<Entry> heap = new List<Entry>();
        private long nextOrder;

        public int Count
        {
            get { return heap.Count; }
        }

        public void Enqueue(T item, int priority)
        {
            heap.Add(new Entry { item = item, priority = priority, order = nextOrder++ });
            int child = heap.Count - 1;
            while (child > 0)
            {
                int parent = (child - 1) / 2;
                if (!Less(heap[child], heap[parent]))
                {
                    break;
                }
                Swap(child, parent);
                child = parent;
            }
        }

        /// <summary>
        /// Removes and gives the item of the lowest priority; throws when the queue is empty.
        /// </summary>
        public T Dequeue()
        {
            if (heap.Count == 0)
            {
                throw new System.InvalidOperationException("The queue is empty.");
            }
            T item = heap[0].item;
            int last = heap.Count - 1;
            heap[0] = heap[last];
            heap.RemoveAt(last);

            int parent = 0;
            while (true)
            {
                int left = parent * 2 + 1;
                if (left >= heap.Count)
                {
                    break;
                }
                int right = left + 1;
                int least = right < heap.Count && Less(heap[right], heap[left]) ? right : left;
                if (!Less(heap[least], heap[parent]))
                {
                    break;
                }
                Swap(least, parent);
                parent = least;
            }
            return item;
        }

        private static bool Less(Entry a, Entry b)
        {
            return a.priority < b.priority || (a.priority == b.priority && a.order < b.order);
        }

        private void Swap(int a, int b)
        {
            Entry temp = heap[a];
            heap[a] = heap[b];
            heap[b] = temp;
        }
    }
}
