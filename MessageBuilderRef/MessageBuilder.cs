/*
 * Serialises file, registry and reporting messages into XML and queues them for CommManager's
 * transfer loop. Each buildMessage overload starts a fresh document with startMessage and appends
 * elements through addNode in a fixed order. endMessage then stores the XML text. Destination and
 * XmlMessage keep the last build, so send always queues the most recent message, and calling it
 * twice queues that message twice.
 */
using System;
using System.Collections;
using System.Xml;
using Communication;
using FileMessageRef;
using ReportingMessageRef;
using RegistryInterface;

namespace MessageBuilderRef
{
    /// <summary>
    /// Builds the XML that MessageExtractor reads back (root Msg, first attribute Type, every
    /// element present even when empty, lists as "a*b*") and puts "ip:port:xml" on the
    /// MessageSender queue for the message's destination.
    /// </summary>
    public class MessageBuilder
    {
        /// <summary>
        /// Replaced on every build. Destination and XmlMessage stay empty until the first build, so
        /// send is meant to follow buildMessage.
        /// </summary>
        XmlDocument Doc;
        XmlElement MsgNode;
        String Destination = "";
        String XmlMessage = "";

        private void startMessage(String type, String destination)
        {
            Doc = new XmlDocument();
            MsgNode = Doc.CreateElement("Msg");
            MsgNode.SetAttribute("Type", type);
            Doc.AppendChild(MsgNode);
            Destination = destination;
        }

        private XmlElement addNode(XmlElement parent, String name, object value)
        {
            XmlElement node = Doc.CreateElement(name);
            // A null value still produces an element, with empty text. Other values use ToString,
            // e.g. 5 gives "5" and true gives "True".
            node.InnerText = value == null ? "" : value.ToString();
            parent.AppendChild(node);
            return node;
        }

        private String endMessage()
        {
            XmlMessage = Doc.OuterXml;
            return XmlMessage;
        }

        private static String joinList(ArrayList list)
        {
            String joined = "";
            if (list != null)
                foreach (object item in list)
                    joined += item + "*";
            return joined;
        }

        private static String dateText(DateTime time)
        {
            // DateTime.MinValue stands for "no time" and gives empty text; other times use the
            // round-trip "o" format, which keeps the full precision and kind.
            return time == DateTime.MinValue ? "" : time.ToString("o");
        }

        public String buildMessage(FileMessage msg)
        {
            // The destination for send is the message's destination address.
            startMessage("File", msg.getDestIp());
            addNode(MsgNode, "SourceIP", msg.getSourceIp());
            addNode(MsgNode, "DestIP", msg.getDestIp());
            addNode(MsgNode, "Number", msg.getOperation_No());
            addNode(MsgNode, "Type", msg.getType());
            addNode(MsgNode, "Name", msg.getFileName());
            addNode(MsgNode, "SourceDir", msg.getSourceDir());
            addNode(MsgNode, "DestDir", msg.getDestDir());
            addNode(MsgNode, "Time", msg.getTime());
            addNode(MsgNode, "ChunkCount", msg.getChunkCount());
            addNode(MsgNode, "Contents", msg.getFileData());
            addNode(MsgNode, "SendFlag", msg.getSendFlag());
            addNode(MsgNode, "ObjType", msg.getObjType());
            addNode(MsgNode, "OperationType", msg.getOperationType());
            addNode(MsgNode, "FileCount", msg.getFileCount());
            addNode(MsgNode, "Error", msg.getError());
            return endMessage();
        }

        public String buildMessage(RegistryMessage msg)
        {
            startMessage("Registry", msg.destinationIP);
            addNode(MsgNode, "SourceIP", msg.sourceIP);
            addNode(MsgNode, "DestIP", msg.destinationIP);
            addNode(MsgNode, "Number", msg.operationID);
            // Enum fields are written as their integer values through the casts.
            addNode(MsgNode, "Type", (int)msg.messageType);
            addNode(MsgNode, "Name", msg.fileName);
            addNode(MsgNode, "Contents", msg.fileContent);
            addNode(MsgNode, "ErrorType", (int)msg.errorMsgType);
            addNode(MsgNode, "ErrorText", msg.errorText);
            // regkeyObject is dereferenced directly, so it must be set before building.
            addNode(MsgNode, "KeyName", msg.regkeyObject.keyName);
            addNode(MsgNode, "ValueCount", msg.regkeyObject.valueCount);
            addNode(MsgNode, "Children", joinList(msg.regkeyObject.Children));
            addNode(MsgNode, "EntryTypes", joinList(msg.regkeyObject.entryTypes));
            addNode(MsgNode, "EntryNames", joinList(msg.regkeyObject.entryNames));
            addNode(MsgNode, "EntryValues", joinList(msg.regkeyObject.entryValues));
            return endMessage();
        }

        public String buildMessage(ReportingMessage msg)
        {
            startMessage("Reporting", msg.getDestIP());
            addNode(MsgNode, "Command", msg.getCommand());
            addNode(MsgNode, "SourceIP", msg.getSourceIP());
            addNode(MsgNode, "DestIP", msg.getDestIP());
            addNode(MsgNode, "SourcePath", msg.getSourcePath());
            addNode(MsgNode, "DestPath", msg.getDestPath());
            addNode(MsgNode, "RollBackStatus", msg.getRollBackStatus());
            addNode(MsgNode, "SubDirectories", joinList(msg.getSubDirectories()));
            addNode(MsgNode, "Files", joinList(msg.getFiles()));
            // DirInfo is always present, even empty, with one File_Info child per entry holding
            // name, time and size.
            XmlElement dirInfo = addNode(MsgNode, "DirInfo", null);
            if (msg.getDirectoryInfo() != null)
                foreach (File_Info info in msg.getDirectoryInfo())
                {
                    XmlElement fileNode = addNode(dirInfo, "File_Info", null);
                    addNode(fileNode, "Name", info.getName());
                    addNode(fileNode, "LastModified", dateText(info.getDateTime()));
                    addNode(fileNode, "Size", info.getSize());
                }
            addNode(MsgNode, "SystemTime", dateText(msg.getSystemTime()));
            addNode(MsgNode, "MsgFrom", msg.getMsgFrom());
            addNode(MsgNode, "MsgType", msg.getMsgType());
            addNode(MsgNode, "Message", msg.getMsg());
            return endMessage();
        }

        /// <summary>
        /// Queues the last built message for its destination, which is already "ip:port".
        /// </summary>
        public bool send()
        {
            // With Destination as "ip:port" the queued text is "ip:port:xml". CommManager splits
            // only at the first two colons, so colons inside the XML stay intact. The queue's
            // result is returned as is.
            return MessageSender.enQSendQ(Destination + ":" + XmlMessage);
        }
    }
}
