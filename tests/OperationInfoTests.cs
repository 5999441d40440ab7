/*
 * Checks how R_OperationInfo counts chunks. Each RecordChunk call adds one chunk to a file that
 * has the given total, and RecordFileInfo becomes true only once that file's count reaches its
 * total. CheckAllfiles becomes true only after as many files as the constructor's third argument
 * have completed.
 */
using FileTransfer;
using Xunit;

namespace P2PCS.Tests
{
    public class OperationInfoTests
    {
        [Fact]
        public void OneChunkFileCompletesOnItsChunk()
        {
            R_OperationInfo op = new R_OperationInfo("10.0.0.1", "/d", 1, "copy");
            op.RecordChunk("a", 1);
            Assert.True(op.RecordFileInfo("a"));
            Assert.True(op.CheckAllfiles());
        }

        [Fact]
        public void SeveralChunksCompleteOnTheLast()
        {
            R_OperationInfo op = new R_OperationInfo("10.0.0.1", "/d", 1, "copy");
            // The loop runs twice, for chunks 1 and 2 of 3, and neither pass may finish the file
            // or the operation; the third call after the loop finishes both.
            for (int chunk = 1; chunk < 3; chunk++)
            {
                op.RecordChunk("a", 3);
                Assert.False(op.RecordFileInfo("a"));
                Assert.False(op.CheckAllfiles());
            }
            op.RecordChunk("a", 3);
            Assert.True(op.RecordFileInfo("a"));
            Assert.True(op.CheckAllfiles());
        }

        [Fact]
        public void OperationCompletesWhenEveryFileHas()
        {
            R_OperationInfo op = new R_OperationInfo("10.0.0.1", "/d", 2, "match");
            op.RecordChunk("a", 1);
            Assert.True(op.RecordFileInfo("a"));
            // Two files are expected here, so one finished file still leaves the operation open.
            Assert.False(op.CheckAllfiles());
            op.RecordChunk("b", 2);
            Assert.False(op.RecordFileInfo("b"));
            // File b needs a second chunk, and only that chunk completes it and with it the whole
            // operation.
            op.RecordChunk("b", 2);
            Assert.True(op.RecordFileInfo("b"));
            Assert.True(op.CheckAllfiles());
        }
    }
}
