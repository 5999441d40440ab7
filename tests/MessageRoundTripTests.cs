/*
 * Checks, field by field, that each message kind survives being built into text by MessageBuilder,
 * queued by send and parsed back by MessageExtractor. Parts builds one peer's reporting queue,
 * file controller and registry controller once, and every test in the parts collection shares
 * them. Its report helper waits on that queue for a chosen report. Smaller tests cover a message
 * without attributes, batch dequeueing from the send queue and the transfer history of FtpRegCom.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Communication;
using FileMessageRef;
using FileTransfer;
using FTPREGCOM;
using MessageBuilderRef;
using MessageExtractorRef;
using RegistryInterface;
using ReportingMessageRef;
using Xunit;

namespace P2PCS.Tests
{
    /// <summary>
    /// One peer's parts, joined as the window joins them; the message queues are static, so the
    /// tests that use them run one at a time.
    /// </summary>
    public static class Parts
    {
        public static readonly ReportingRecvQueue.BlockingQueue queue = new ReportingRecvQueue.BlockingQueue();
        /// <summary>
        /// Static initializers run in textual order, so queue exists before the controllers that
        /// take it, and files exists before registry.
        /// </summary>
        public static readonly FileController files = new FileController(queue, new FtpRegCom());
        public static readonly RegistryController registry = new RegistryController(new FtpRegCom(), queue, files);

        // The text of the next report on the peer's queue that the test waits for.
        public static string report(Func<ReportingMessage, bool> wanted)
        {
            Task<string> next = Task.Run(() =>
            {
                while (true)
                {
                    // Items that are not reporting messages, or not the wanted one, are taken off
                    // the queue and dropped, so a test waiting here consumes everything that comes
                    // before its report.
                    ReportingMessage msg = queue.deQ() as ReportingMessage;
                    if (msg != null && wanted(msg))
                        return msg.getMsg();
                }
            });
            // Gives up after ten seconds, so a missing report fails the test instead of stalling
            // it.
            Assert.True(next.Wait(10000), "no report");
            return next.Result;
        }
    }

    [Collection("parts")]
    public class MessageRoundTripTests
    {
        static readonly ReportingRecvQueue.BlockingQueue queue = Parts.queue;
        static readonly RegistryController registry = Parts.registry;

        // What the communication layer delivers to the peer for a message queued by send().
        static MessageExtractor deliver(string destination)
        {
            string queued = MessageSender.deQSendQ();
            Assert.StartsWith(destination + ":<Msg Type=", queued);
            MessageExtractor extractor = new MessageExtractor(queue, registry);
            extractor.processMessage("Message::" + queued.Substring(destination.Length + 1));
            return extractor;
        }

        [Fact]
        public void AMsgWithoutAttributesIsSkipped()
        {
            MessageExtractor extractor = new MessageExtractor(queue, registry);
            // Passes when processMessage throws nothing for a Msg element that has no attributes.
            Assert.Null(Record.Exception(() => extractor.processMessage("Message::<Msg><SourceIP /></Msg>")));
        }

        [Fact]
        public void ABatchKeepsTheMessagesItTookAndMarksOnlyTheRest()
        {
            MessageSender.enQSendQ(new[] { "one", "two" });
            // Asking for three messages with two queued returns both unchanged, with the literal
            // ErrorX! in the missing third place.
            Assert.Equal(new[] { "one", "two", "ErrorX!" }, MessageSender.deQSendQ(3));
        }

        [Fact]
        public void ANewFtpRegComKeepsTheTransferHistory()
        {
            FtpRegCom first = new FtpRegCom();
            first.FileSent("k.reg", "10.0.0.2", "10.0.0.1", "to", "from");
            // Constructing a second instance must not clear what the first recorded as sent.
            new FtpRegCom();
            Assert.True(first.IsFileSent("k.reg", "10.0.0.2", "10.0.0.1", "to", "from"));
        }

        [Fact]
        public void FileMessageRoundTrip()
        {
            FileMessage msg = new FileMessage();
            msg.setSourceIp("10.0.0.1:7070");
            msg.setDestIp("10.0.0.2:7071");
            msg.setOperation_No(42);
            msg.setType("remote");
            // Angle brackets in the name check that the text is escaped when built and restored
            // when read.
            msg.setFileName("a<b>.txt");
            // A Windows path with a backslash and a Unix path are both carried as given.
            msg.setSourceDir("C:\\src");
            msg.setDestDir("/tmp/dest");
            msg.setChunkCount(3);
            msg.setFileData("AAEC");
            msg.setSendFlag(0);
            msg.setObjType("test");
            msg.setOperationType("copy");
            msg.setFileCount(2);
            msg.setError("none");
            MessageBuilder mb = new MessageBuilder();
            mb.buildMessage(msg);
            Assert.True(mb.send());

            FileMessage got = deliver("10.0.0.2:7071").getFileMessage();
            Assert.Equal("10.0.0.1:7070", got.getSourceIp());
            Assert.Equal("10.0.0.2:7071", got.getDestIp());
            Assert.Equal(42, got.getOperation_No());
            Assert.Equal("remote", got.getType());
            Assert.Equal("a<b>.txt", got.getFileName());
            Assert.Equal("C:\\src", got.getSourceDir());
            Assert.Equal("/tmp/dest", got.getDestDir());
            Assert.Equal(3, got.getChunkCount());
            Assert.Equal("AAEC", got.getFileData());
            Assert.Equal(0, got.getSendFlag());
            Assert.Equal("copy", got.getOperationType());
            Assert.Equal(2, got.getFileCount());
            Assert.Equal("none", got.getError());
        }

        [Fact]
        public void RegistryMessageRoundTrip()
        {
            RegistryMessage msg = new RegistryMessage();
            msg.sourceIP = "10.0.0.1:7070";
            msg.destinationIP = "10.0.0.2:7072";
            msg.operationID = "17";
            msg.messageType = RegEnumMsg.UNKNOWN_MESSAGE;
            // A name with '~' separators and an '=' in the key part must come back unchanged.
            msg.fileName = "f~HKEY_CURRENT_USER=Software~g~17.reg";
            msg.errorMsgType = RegEnumErr.MATCH_REPLY_ERROR;
            msg.errorText = "bad";
            msg.regkeyObject.keyName = "HKEY_CURRENT_USER\\Software";
            msg.regkeyObject.valueCount = 2;
            msg.regkeyObject.Children = new ArrayList(new string[] { "A", "B" });
            msg.regkeyObject.entryNames = new ArrayList(new string[] { "n1", "n2" });
            msg.regkeyObject.entryTypes = new ArrayList(new string[] { "System.String", "System.Int32" });
            // An empty value string must come back empty rather than dropped, so the lists keep
            // equal lengths.
            msg.regkeyObject.entryValues = new ArrayList(new string[] { "", "5" });
            MessageBuilder mb = new MessageBuilder();
            mb.buildMessage(msg);
            mb.send();

            RegistryMessage got = deliver("10.0.0.2:7072").getRegistryMessage();
            Assert.Equal("10.0.0.1:7070", got.sourceIP);
            Assert.Equal("10.0.0.2:7072", got.destinationIP);
            Assert.Equal("17", got.operationID);
            Assert.Equal(RegEnumMsg.UNKNOWN_MESSAGE, got.messageType);
            Assert.Equal("f~HKEY_CURRENT_USER=Software~g~17.reg", got.fileName);
            Assert.Equal(RegEnumErr.MATCH_REPLY_ERROR, got.errorMsgType);
            Assert.Equal("bad", got.errorText);
            Assert.Equal("HKEY_CURRENT_USER\\Software", got.regkeyObject.keyName);
            Assert.Equal(2, got.regkeyObject.valueCount);
            Assert.Equal(new object[] { "A", "B" }, got.regkeyObject.Children.ToArray());
            Assert.Equal(new object[] { "n1", "n2" }, got.regkeyObject.entryNames.ToArray());
            Assert.Equal(new object[] { "System.String", "System.Int32" }, got.regkeyObject.entryTypes.ToArray());
            Assert.Equal(new object[] { "", "5" }, got.regkeyObject.entryValues.ToArray());
        }

        [Fact]
        public void ReportingMessageRoundTrip()
        {
            // A fixed time is used, so the value sent and the value read can be compared exactly.
            DateTime when = new DateTime(2026, 3, 4, 5, 6, 7);
            File_Info info = new File_Info();
            info.setName("x.bin");
            info.setDateTime(when);
            info.setSize(1234567);
            ReportingMessage msg = new ReportingMessage();
            msg.setCommand("L->R");
            msg.setSourceIP("10.0.0.1:7070");
            msg.setDestIP("10.0.0.2:7073");
            msg.setSourcePath("/a");
            msg.setDestPath("/b");
            msg.setRollBackStatus(true);
            msg.setSubDirectories(new ArrayList(new string[] { "s1", "s2" }));
            msg.setFiles(new ArrayList(new string[] { "f1" }));
            // The directory list carries a File_Info object, which must come back as one with the
            // same name, time and size.
            msg.setDirectoryInfo(new ArrayList(new object[] { info }));
            msg.setSystemTime(when);
            msg.setMsgFrom(1);
            msg.setMsgType(2);
            // The message text starts with markup-like characters to check that it is escaped in
            // the built message.
            msg.setMsg("<COPY GET>Script");
            MessageBuilder mb = new MessageBuilder();
            mb.buildMessage(msg);
            mb.send();

            ReportingMessage got = deliver("10.0.0.2:7073").getReportingMessage();
            Assert.Equal("L->R", got.getCommand());
            Assert.Equal("10.0.0.1:7070", got.getSourceIP());
            Assert.Equal("10.0.0.2:7073", got.getDestIP());
            Assert.Equal("/a", got.getSourcePath());
            Assert.Equal("/b", got.getDestPath());
            Assert.True(got.getRollBackStatus());
            Assert.Equal(new object[] { "s1", "s2" }, got.getSubDirectories().ToArray());
            Assert.Equal(new object[] { "f1" }, got.getFiles().ToArray());
            // Assert.Single also checks that exactly one entry came back.
            File_Info gotInfo = (File_Info)Assert.Single(got.getDirectoryInfo());
            Assert.Equal("x.bin", gotInfo.getName());
            Assert.Equal(when, gotInfo.getDateTime());
            Assert.Equal(1234567, gotInfo.getSize());
            Assert.Equal(when, got.getSystemTime());
            Assert.Equal(1, got.getMsgFrom());
            Assert.Equal(2, got.getMsgType());
            Assert.Equal("<COPY GET>Script", got.getMsg());
        }
    }
}
