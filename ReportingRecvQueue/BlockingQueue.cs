/* Responsibilities:
*  - Queue class that uses system locking and blocking to:
*    - support multiple enQ producing threads and single deQ consuming thread
*    - support deQ blocking when Queue is empty
*  - Note that this is a "naked queue" because it knows nothing about
*      the items placed there by enQ or returned by deQ.
*/
using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections;
using ReportingMessageRef;

namespace ReportingRecvQueue
{
    /// <summary>
    /// Every access to que in enQ and deQ holds the lock on que itself, while arEvent is used only
    /// to wake a waiting deQ.
    /// </summary>
    public class BlockingQueue
    {
        Queue que;
        AutoResetEvent arEvent;

        public BlockingQueue()
        {
            que = new Queue();
            // Starting unsignaled makes a deQ on an empty queue wait for the first enQ.
            arEvent = new AutoResetEvent(false);
        }

        public void enQ(IObject msg)
        {
            lock (que)
            {
                que.Enqueue(msg);
            }
            arEvent.Set();  // signal that something is in queue
        }

        /// <summary>
        /// Returns items in the order enQ added them, and blocks while the queue is empty.
        /// </summary>
        public IObject deQ()
        {
            while (true)
            {
                lock (que)
                {
                    if (que.Count > 0)
                        return (IObject)que.Dequeue();
                }
                // A signal set by an enQ that came before this wait wakes it at once; the loop
                // then rechecks the queue, so an old signal finds nothing and waits again.
                arEvent.WaitOne(); // wait until someone does enq
            }
        }

        /// <summary>
        /// Loops until deQ returns null, so enqueuing null ends this consumer.
        /// </summary>
        void ThreadProc()
        {
            IObject msg;
            do
            {
                msg = deQ();
                Console.Write("\n    received {0}, Queue Length = {1}", msg, que.Count);
                Thread.Sleep(20);
            } while (msg != null);
        }
    }
}
