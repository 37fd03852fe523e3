/*
 * Bounded queue shared between threads: producers wait in Enqueue until there is room or their
 * token is cancelled, while consumers take one item or drain the queue without waiting. Every
 * access to the inner Queue happens inside a lock on that Queue.
 */
using System.Collections.Generic;
using System.Threading;
namespace IndexCommons.Utils {
    public class MultiElementQueue<T> where T : class {
        private static System.Random rnd = new System.Random();
        private int MaxElementsInQueue { get; set; }
        private Queue<T> Queue { get; set; } = new Queue<T>();

        public MultiElementQueue(int maxElements) {
            MaxElementsInQueue = maxElements;
        }
        public bool QueueFull() {
            lock (Queue) {
                return Queue.Count >= MaxElementsInQueue;
            }
        }
        public void Enqueue(T item, CancellationToken token) {
            // If the token is already cancelled, or is cancelled while waiting, the loop ends and
            // the item is not added.
            while (!token.IsCancellationRequested) {
                while (QueueFull() && !token.IsCancellationRequested) Thread.Sleep(rnd.Next(100, 400));
                lock (Queue) {
                    // Rechecks the count under the lock, since another producer may fill the last
                    // slot after QueueFull returns; continue goes back to waiting.
                    if (Queue.Count >= MaxElementsInQueue) continue;
                    Queue.Enqueue(item);
                }
                break;
            }
        }
        public void Enqueue(IEnumerable<T> items, CancellationToken token) {
            foreach (var item in items) Enqueue(item, token);
        }
        public T Dequeue() {
            lock (Queue) {
                // Returns null when empty, as T is a reference type.
                return Queue.Count > 0 ? Queue.Dequeue() : default(T);
            }
        }

        public T[] DequeueAll() {
            List<T> list = new List<T>();
            lock (Queue) {
                while (Queue.Count > 0) list.Add(Queue.Dequeue());
            }
            return list.ToArray();
        }
    }
}
