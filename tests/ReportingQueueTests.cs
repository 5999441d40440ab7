/*
 * Checks that BlockingQueue hands every enqueued message to a reader already blocked in deQ. A
 * background thread takes messages in a loop and signals each one, and the test waits up to two
 * seconds for every one of 20000 messages.
 */
using System.Threading;
using ReportingMessageRef;
using Xunit;

namespace P2PCS.Tests
{
    public class ReportingQueueTests
    {
        [Fact]
        public void EveryMessageReachesAWaitingReader()
        {
            ReportingRecvQueue.BlockingQueue queue = new ReportingRecvQueue.BlockingQueue();
            AutoResetEvent taken = new AutoResetEvent(false);
            Thread reader = new Thread(() => { while (true) { queue.deQ(); taken.Set(); } });
            reader.IsBackground = true;
            reader.Start();
            // Many rounds of enqueuing while the reader waits make a lost wake-up likely to show
            // as a timeout.
            for (int i = 0; i < 20000; i++)
            {
                queue.enQ(new ReportingMessage());
                Assert.True(taken.WaitOne(2000), "message " + i + " was not taken");
            }
        }
    }
}
