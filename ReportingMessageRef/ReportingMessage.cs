/*
 * Holds plain data for reporting messages: an abstract base whose getObjectType returns a kind
 * string, a File_Info record of a file's name, last-modified time and size, and ReportingMessage.
 * ReportingMessage carries a command, IPs, paths, a rollback flag, directory listings, a
 * timestamp, a sender, a type and text. Apart from the constructor and getObjectType, each member
 * is a setter or getter that stores or returns one field as is, with no checks. Fields not yet set
 * keep their defaults: null, false, DateTime.MinValue or 0.
 */
using System;
using System.Collections;

namespace ReportingMessageRef
{
    /// <summary>
    /// The part that sends a reporting message (its MsgFrom), as recvThread reads it.
    /// </summary>
    public enum UISENDERS
    {
        /// <summary>
        /// Values start at 1, so a MsgFrom left at its default of 0 matches no sender.
        /// </summary>
        FileTransfer = 1,
        Registry = 2,
        Script = 3,
        Communication = 4
    }

    /// <summary>
    /// The kind of a reporting message (its MsgType): an error or a log line.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// These also start at 1, so an unset MsgType of 0 is neither an error nor a log line.
        /// </summary>
        eERROR = 1,
        eLOG = 2
    }

    /// <summary>
    /// Each subclass returns a fixed kind string from getObjectType.
    /// </summary>
    abstract public class IObject
    {
        public abstract String getObjectType();
    }

    /// <summary>
    /// Stores one file's name, last-modified time and size, with no checks on the values.
    /// </summary>
    public class File_Info
    {
        private string Name;
        private DateTime LastModified;
        private long Size;

        public void setName(string name)
        {
            Name = name;
        }

        public string getName()
        {
            return Name;
        }

        public void setDateTime(DateTime dt)
        {
            LastModified = dt;
        }

        public DateTime getDateTime()
        {
            return LastModified;
        }

        public void setSize(long size)
        {
            Size = size;
        }

        public long getSize()
        {
            return Size;
        }
    }

    public class ReportingMessage : IObject
    {
        /// <summary>
        /// Only the constructor sets this, to "REPORTING", and no setter changes it.
        /// </summary>
        private string Type;
        private string Command;
        private string SourceIP;
        private string DestIP;
        private string SourcePath;
        private string DestPath;
        private Boolean RollBackStatus;
        /// <summary>
        /// These three lists are untyped ArrayLists, and their setters keep the caller's reference
        /// rather than a copy, so later changes to a list show through in the message.
        /// </summary>
        private ArrayList SubDirectories;
        private ArrayList Files;
        private ArrayList DirectoryInfo;
        /// <summary>
        /// Holds DateTime.MinValue until setSystemTime is called.
        /// </summary>
        private DateTime SystemTime;
        private int MsgFrom;
        private int MsgType;
        private string message;

        public ReportingMessage()
        {
            Type = "REPORTING";
        }

        public override String getObjectType() { return Type; }

        public void setCommand(string command)
        {
            Command = command;
        }

        public string getCommand()
        {
            return Command;
        }

        public void setSourceIP(string IP)
        {
            SourceIP = IP;
        }

        public string getSourceIP()
        {
            return SourceIP;
        }

        public void setDestIP(string IP)
        {
            DestIP = IP;
        }


        public string getDestIP()
        {
            return DestIP;
        }

        public void setSourcePath(string Path)
        {
            SourcePath = Path;
        }

        public string getSourcePath()
        {
            return SourcePath;
        }

        public void setDestPath(string Path)
        {
            DestPath = Path;
        }

        public string getDestPath()
        {
            return DestPath;
        }

        public void setRollBackStatus(bool status)
        {
            RollBackStatus = status;
        }

        public bool getRollBackStatus()
        {
            return RollBackStatus;
        }

        public void setSubDirectories(ArrayList subdirs)
        {
            SubDirectories = subdirs;
        }

        public ArrayList getSubDirectories()
        {
            return SubDirectories;
        }

        public void setFiles(ArrayList files)
        {
            Files = files;
        }

        public ArrayList getFiles()
        {
            return Files;
        }

        public void setDirectoryInfo(ArrayList _DirectoryInfo)
        {
            DirectoryInfo = _DirectoryInfo;
        }

        public ArrayList getDirectoryInfo()
        {
            return DirectoryInfo;
        }

        public void setSystemTime(DateTime _SystemTime)
        {
            SystemTime = _SystemTime;
        }

        public DateTime getSystemTime()
        {
            return SystemTime;
        }

        /// <summary>
        /// Takes a UISENDERS value as an int; for example, (int)UISENDERS.Registry stores 2.
        /// </summary>
        public void setMsgFrom(int Form)
        {
            MsgFrom = Form;
        }

        public int getMsgFrom()
        {
            return MsgFrom;
        }

        /// <summary>
        /// The parameter named Type hides the Type field, so this writes only MsgType and leaves
        /// the "REPORTING" tag unchanged.
        /// </summary>
        public void setMsgType(int Type)
        {
            MsgType = Type;
        }

        public int getMsgType()
        {
            return MsgType;
        }

        public void setMsg(string msg)
        {
            message = msg;
        }

        public string getMsg()
        {
            return message;
        }

    }
}
