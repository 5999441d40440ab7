using System;
using System.IO;
using System.Threading.Tasks;
using Communication;
using FileMessageRef;
using FileTransfer;
using MessageExtractorRef;
using ReportingMessageRef;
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

        // The next message the peer sends, as the other peer's extractor reads it.
        static FileMessage sent()
        {
            Task<string> next = Task.Run(() => MessageSender.deQSendQ());
            Assert.True(next.Wait(10000), "nothing sent");
            MessageExtractor extractor = new MessageExtractor(Parts.queue, Parts.registry);
            extractor.processMessage("Message::" + next.Result.Substring(next.Result.IndexOf('<')));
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
        public void ACopyOfAnUnknownNameIsRefusedBeforeAnythingIsSent()
        {
            File.WriteAllText(Path.Combine(dir, "known.txt"), "k");
            Parts.files.copyFiles("remote", dir, "/elsewhere", "10.0.0.1:7070", "10.0.0.2:7071", new[] { "known.txt", "unknown.txt" });
            Task<ReportingMessage> log = Task.Run(() =>
            {
                ReportingMessage next;
                while ((next = (ReportingMessage)Parts.queue.deQ()).getMsgFrom() != 1 || next.getMsg().StartsWith("File Recieved"))
                    ;
                return next;
            });
            Assert.True(log.Wait(10000));
            Assert.Equal("File Copy Operation Failed..One or more files could not be found on source machine.", log.Result.getMsg());
        }
    }
}
