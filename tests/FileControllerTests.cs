/*
 * Drives the peer's shared FileController by pushing file messages into its queue. It then reads
 * the answer either from the static send queue, parsed as the other peer would parse it, or from
 * the reporting queue through Parts.report. Each test gets its own empty temporary folder. The
 * shared collection keeps these tests from running alongside the round-trip tests, which use the
 * same static queues.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Communication;
using FileMessageRef;
using FileTransfer;
using MessageExtractorRef;
using Xunit;

namespace P2PCS.Tests
{
    [Collection("parts")]
    public class FileControllerTests
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "fc" + Guid.NewGuid().ToString("N"));

        public FileControllerTests()
        {
            Directory.CreateDirectory(dir);
            Assert.NotNull(Parts.files);    // starts the peer's file controller
        }

        // The next message the peer sends, as it stands on the send queue.
        static string nextSent()
        {
            // The dequeue runs on another task, so a peer that sends nothing fails the test after
            // ten seconds instead of stalling it.
            Task<string> next = Task.Run(() => MessageSender.deQSendQ());
            Assert.True(next.Wait(10000), "nothing sent");
            return next.Result;
        }

        // The next message the peer sends, as the other peer's extractor reads it.
        static FileMessage sent()
        {
            string next = nextSent();
            MessageExtractor extractor = new MessageExtractor(Parts.queue, Parts.registry);
            // The queued text carries the destination before the XML, so everything before the
            // first '<' is replaced by the Message:: prefix that the extractor reads.
            extractor.processMessage("Message::" + next.Substring(next.IndexOf('<')));
            return extractor.getFileMessage();
        }

        static FileMessage request(string type, int sendFlag, string name)
        {
            FileMessage msg = new FileMessage();
            msg.setSourceIp("10.0.0.1:7070");
            msg.setDestIp("10.0.0.2:7071");
            msg.setOperation_No(900);
            msg.setType(type);
            msg.setSendFlag(sendFlag);
            msg.setFileName(name);
            msg.setFileCount(1);
            msg.setObjType("filetransfer");
            msg.setOperationType("copy");
            return msg;
        }

        [Fact]
        public void AFileThatCannotBeReadIsAnsweredWithAFailedAck()
        {
            // A folder named like the file makes the read fail, and the failure is acknowledged
            // back to the requesting source.
            Directory.CreateDirectory(Path.Combine(dir, "folder.txt"));
            FileMessage msg = request("local", 0, "folder.txt");
            msg.setSourceDir(dir);
            FileController.pushInQ(msg);
            FileMessage ack = sent();
            Assert.Equal("ackfail", ack.getObjType());
            Assert.Equal("10.0.0.1:7070", ack.getDestIp());
            Assert.Equal("Error: Could not read folder.txt", ack.getError());
        }

        [Fact]
        public void AChunkThatCannotBeWrittenIsAnsweredWithAFailedAck()
        {
            // A name that climbs out of the target folder must be refused rather than written, and
            // no file of that name may appear in the folder.
            FileMessage msg = request("remote", 0, "../escaped.txt");
            msg.setDestDir(dir);
            msg.setChunkCount(1);
            msg.setFileData(Convert.ToBase64String(new byte[] { 1, 2, 3 }));
            FileController.pushInQ(msg);
            FileMessage ack = sent();
            Assert.Equal("ackfail", ack.getObjType());
            Assert.Equal("Error: Could not write ../escaped.txt", ack.getError());
            Assert.False(File.Exists(Path.Combine(dir, "escaped.txt")));
        }

        [Fact]
        public void AChunkThatCannotBeDecodedLeavesTheFileFreeForTheNext()
        {
            string time = DateTime.Now.ToString();
            // The failed decode returns 0, and a second receiver for the same file then succeeding
            // with 1 shows that the first left nothing open on it.
            Assert.Equal(0, new FileRecv(dir, "x.bin").recvFile("not base64!", time));
            Assert.Equal(1, new FileRecv(dir, "x.bin").recvFile(Convert.ToBase64String(new byte[] { 1 }), time));
        }

        // A file of the folder held open by another, so the folder cannot be backed up for a rollback.
        FileStream hold()
        {
            File.WriteAllText(Path.Combine(dir, "held.txt"), "old");
            // FileShare.None blocks every other open while the stream lives; callers release it by
            // disposing it.
            return File.Open(Path.Combine(dir, "held.txt"), FileMode.Open, FileAccess.Read, FileShare.None);
        }

        static FileMessage chunk(FileMessage msg)
        {
            msg.setChunkCount(1);
            msg.setTime(DateTime.Now.ToString());
            msg.setFileData(Convert.ToBase64String(new byte[] { 1, 2 }));
            return msg;
        }

        [Fact]
        public void ACopyIntoAFolderThatCannotBeBackedUpIsRefused()
        {
            FileMessage msg = chunk(request("remote", 0, "new.txt"));
            msg.setOperation_No(901);
            msg.setDestDir(dir);
            using (hold())
            {
                FileController.pushInQ(msg);
                Assert.Equal("ackfail", sent().getObjType());
            }
            // This is checked after the hold is released, so it shows that the refused copy wrote
            // nothing even once the folder was free.
            Assert.False(File.Exists(Path.Combine(dir, "new.txt")));
        }

        [Fact]
        public void ACopyFromTheOtherPeerIntoAFolderThatCannotBeBackedUpIsLoggedAsFailed()
        {
            Parts.files.copyFiles("local", "/there", dir, "10.0.0.1:7070", "10.0.0.2:7071", new[] { "new.txt" });
            string asked = nextSent();
            // the other peer's answer: the file's one chunk
            FileMessage answer = chunk(request("local", 0, "new.txt"));
            // The answer reuses the operation number that the peer put in its request, read from
            // the Number element, so it is taken as the reply to that copy.
            answer.setOperation_No(int.Parse(Regex.Match(asked, "<Number>(\\d+)</Number>").Groups[1].Value));
            answer.setSourceIp("10.0.0.2:7071");
            answer.setDestIp("10.0.0.1:7070");
            answer.setDestDir(dir);
            using (hold())
            {
                FileController.pushInQ(answer);
                Assert.Equal("Remote to local copy operation failed ", Parts.report(msg => msg.getMsg().StartsWith("Remote to local")));
            }
        }

        [Fact]
        public void ACopyOfAnUnknownNameIsRefusedBeforeAnythingIsSent()
        {
            File.WriteAllText(Path.Combine(dir, "known.txt"), "k");
            // One name exists and one does not, so the whole copy is refused; the filter skips
            // receipt reports from the file transfer sender.
            Parts.files.copyFiles("remote", dir, "/elsewhere", "10.0.0.1:7070", "10.0.0.2:7071", new[] { "known.txt", "unknown.txt" });
            Assert.Equal("File Copy Operation Failed..One or more files could not be found on source machine.",
                Parts.report(msg => msg.getMsgFrom() == (int)ReportingMessageRef.UISENDERS.FileTransfer && !msg.getMsg().StartsWith("File Recieved")));
        }
    }
}
