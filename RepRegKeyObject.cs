/*
 * Holds a registry key (RegKeyObject) together with request details: a command, remote IP, source
 * path, message and a list of selected names. It reports its object type as "REGISTRY", which the
 * constructor sets. The other fields stay null until their setters are called. Each getter returns
 * the stored reference as is.
 */
using System.Collections;
using System;
using ReportingMessageRef;
using RegistryInterface;

namespace P2PCS
{

    public class RepRegKeyObject : IObject
    {
        /// <summary>
        /// Only the constructor assigns this, and no setter exists, so it stays "REGISTRY".
        /// </summary>
        private string Type;
        private RegKeyObject KeyData;
        private string Command;
        private string RemoteIP;
        private string SourcePath;
        private string Message;
        private ArrayList SelectedNames;

        public RepRegKeyObject()
        {
            Type = "REGISTRY";
        }
        public void setkeyObj(RegKeyObject k)
        {
            KeyData = k;
        }

        public RegKeyObject getkeyObj()
        {
            return KeyData;
        }
        public override string getObjectType()
        {
            return Type;
        }

        public void setCommand(string command)
        {
            Command = command;
        }

        public string getCommand()
        {
            return Command;
        }

        public void setRemoteIP(string IP)
        {
            RemoteIP = IP;
        }

        public string getRemoteIP()
        {
            return RemoteIP;
        }

        public void setSourcePath(string Path)
        {
            SourcePath = Path;
        }

        public string getSourcePath()
        {
            return SourcePath;
        }

        public void setMsg(string msg)
        {
            Message = msg;
        }

        public string getMsg()
        {
            return Message;
        }

        /// <summary>
        /// Keeps the caller's list object itself, so later edits to that list show through
        /// getSelectedNames.
        /// </summary>
        public void setSelectedNames(ArrayList s)
        {
            SelectedNames = s;
        }

        public ArrayList getSelectedNames()
        {
            return SelectedNames;
        }
    }
}
