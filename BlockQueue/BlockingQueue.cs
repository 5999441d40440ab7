using System.Collections;
using System.Threading;

namespace BlockQueue
{
    public class BlockingQueue
    {
        Queue blockingQ;
        ManualResetEvent ev;

        public BlockingQueue()
        {
            blockingQ = Queue.Synchronized(new Queue());      // Synchronize the queue
            ev = new ManualResetEvent(false);
        }

        public void enQ(object msg)
        {
            // Adding and the event Set happen under the same lock that deQ uses, so a taker cannot
            // Reset the event after this message arrives and then wait forever.
            lock (blockingQ)
            {
                blockingQ.Enqueue(msg);                 // Enqueue a message
                ev.Set();                               // Set event to unblock dequer wait
            }
        }

        public object deQ()
        {
            while (true)
            {
                lock (blockingQ)                        // Critical section
                {
                    if (blockingQ.Count != 0)
                        return blockingQ.Dequeue();     // Return new head of queue
                    // Reset only while holding the lock with the queue seen empty; the next enQ
                    // sets it again.
                    ev.Reset();                         // Block the thread
                }
                // Waiting outside the lock lets enQ proceed; on wake the loop rechecks, since
                // another taker may have taken the message.
                ev.WaitOne();                           // Wait till it unblocks
            }
        }
    }


}
