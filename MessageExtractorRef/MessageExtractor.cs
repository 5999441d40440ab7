using System;
using System.Linq;
using Communication;
using System.Xml;
using System.Collections;
using System.Threading;
using FileMessageRef;
using ReportingMessageRef;
using FileTransfer;
using ReportingRecvQueue;
using RegistryInterface;

namespace MessageExtractorRef
{
    /// <summary>
    /// Parses prefixed XML messages taken from MessageReceiver and hands each one to the file,
    /// registry or reporting queue. MsgNode, TempNode and the three message fields are reused for
    /// every message, so each one is overwritten by the next.
    /// </summary>
    public class MessageExtractor
    {
        String XmlMessage;                              //XmlMessage contains message received from CommLib
        String MessageType;

        XmlDocument Doc;                               //XMlDocoument object
        XmlNode MsgNode;                               //XmlNode object for Msg
        XmlNode TempNode;

        FileMessage FileMsg;            //FileMessage object to store the FileMessage being extracted
        ReportingMessage RepMsg;        //ReportingMessage Object 
        BlockingQueue ReportingQueue;   //ReportingQueue into which theReportingMessages are pushed

        RegistryMessage RegMsg;         //Registry Message Object
        Thread ReceiveThread;           //Thread that receives the messagesfrom commLib and pushes it into respective Queues
        RegistryController Reg;         //Accesses RegController


        /**
        * Method : MessageExtractor
        * Input : NULL
        * Description : This is a constructor which creates the Doc object 
        * (which is of XmlDocument Type) 
        * and starts extracting the messages from the ReceiveQ of CommLib.
        * Output : NULL
        * */
        public MessageExtractor()
        {
            // With this constructor ReportingQueue and Reg stay null, so Reporting and Registry
            // messages throw NullReferenceException at enqueue and are skipped.
            XmlMessage = "";
            MessageType = "";

            Doc = new XmlDocument();                //Creates a new object of XMlDcoument type and points it to the created XMLDoc object
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by a
            // received message.
            Doc.XmlResolver = null;
            //MessageExtractor completes initialization and starts receiving the messages
            receiveMessage();
        }

        /// <summary>
        /// RepQueue receives Reporting messages and regcontroller receives Registry messages.
        /// </summary>
        public MessageExtractor(BlockingQueue RepQueue, RegistryController regcontroller)
        {
            // Both dependencies are assigned before receiveMessage, because the receive thread may
            // use them as soon as it starts.
            Reg = regcontroller;

            ReportingQueue = RepQueue;

            XmlMessage = "";
            MessageType = "";

            Doc = new XmlDocument();                //Creates a new object of XMlDcoument type and points it to the created XMLDoc object
            Doc.XmlResolver = null;
            //MessageExtractor completes initialization and starts receiving the messages
            receiveMessage();
        }

        /**
        * Method : recieveMessage
        * Input : NULL
        * Description :  This method uses a thread to start extracting the messages
        * Output : Null
        **/
        public void receiveMessage()
        {
            // The thread is not marked IsBackground, so while it loops it keeps the process alive.
            // The constructor returns as soon as the thread is started.
            ReceiveThread = new Thread(receiveProcess);
            ReceiveThread.Start();

        }

        /**
        * Method : receiveProcess
        * Input : NULL
        * Description : This method deques the received message from the ReceiveQ of 
        * CommLibrary and passes the TempMsg to the processMessge method
        * Output : Null
        **/
        public void receiveProcess()
        {
            try
            {
                while (true)
                {
                    String TempMsg = MessageReceiver.deQReceiveQ();
                    // Each extractMessage runs before its enqueue, so a message that throws while
                    // being parsed is never enqueued, though the partly filled object stays in its
                    // field.
                    try
                    {
                        processMessage(TempMsg);        //Calling processMessage to start extracting the message
                    }
                    catch (XmlException)
                    {
                        //A message that cannot be parsed is skipped and receiving continues
                    }
                    catch (NullReferenceException)
                    {
                        //A message with missing nodes or attributes is skipped
                    }
                    catch (ArgumentException)
                    {
                        //A message with missing delimiters is skipped
                    }
                    catch (FormatException)
                    {
                        //A message with malformed field values is skipped
                    }
                    catch (OverflowException)
                    {
                        //A message with out of range numeric values is skipped
                    }
                }
            }
            catch (Exception)
            {
                // Any exception other than those caught per message ends the loop, and with it the
                // receive thread.
                if (ReceiveThread.IsAlive) ReceiveThread.Abort();
            }

        }

        /**
        * Method : processMessage
        * Input : TempMsg (Temporary variable to extract the messages from them)
        * Description : This method takes the received message and extracts all the data from it 
        * and places it in their respective objects typecasted to IObject type.
        * Output : Null
        **/
        public void processMessage(String TempMsg)
        {
            String Error = "";                              //Contains data for the <Error> tag
            String Status = "";                             //Contains data for the <Status> tag

            // A received message is "Kind:Text:Xml". The first token sets MessageType, the second
            // is the error text for "Failure" and the status text otherwise. Neither token may
            // contain ":".
            getParam(ref TempMsg, ref MessageType, ":");

            if (MessageType == "Failure")
                getParam(ref TempMsg, ref Error, ":");
            else if (MessageType == "Success")
                getParam(ref TempMsg, ref Status, ":");
            else
                getParam(ref TempMsg, ref Status, ":");

            // Only the first two colons are consumed, so the XML body may contain colons.
            XmlMessage = TempMsg;

            Doc.LoadXml(XmlMessage);        //Loads the Received XML message
            // A root other than Msg gives null here, and the next line then throws
            // NullReferenceException, so the message is skipped.
            MsgNode = Doc.SelectSingleNode("Msg");

            // Type is recognised only as the first attribute of Msg. A Msg with no attributes, or
            // whose Type is not File, Registry or Reporting, is dropped without any output.
            if (MsgNode.Attributes != null && MsgNode.Attributes.Count > 0 && MsgNode.Attributes[0].Name.Equals("Type"))       //Checks the Type attribuet of the Msg tag
            {
                if (MsgNode.Attributes[0].Value.Equals("File"))
                {
                    FileMsg = new FileMessage();
                    extractMessage(FileMsg, Error, Status);       //Extracts Message for FileSystem
                    enQFileMessage();       //enqueues the filemessage into the FileReqQ
                }
                else if (MsgNode.Attributes[0].Value.Equals("Registry"))
                {
                    RegMsg = new RegistryMessage();
                    extractMessage(RegMsg, Error, Status);          //Extracts Message for Registry Requests
                    enQRegistryMessage();
                }
                else if (MsgNode.Attributes[0].Value.Equals("Reporting"))
                {
                    RepMsg = new ReportingMessage();
                    extractMessage(RepMsg, Error,Status);       // Extracts message for Reporting Service
                    enQReportingMessage();
                }
            }
        }

        /**
        * Method : extractMessage
        * Input : FileMsg is of type FileMessge and is a place holder for the FileMessage Object
        * Description : This method extracts the file message data into FileMsg
        * Output : Null
        **/
        public void extractMessage(FileMessage FileMsg, String Error,String Status)
        {
            // Every element selected below must be present, even when empty, or a
            // NullReferenceException skips the whole message.
            TempNode = MsgNode.SelectSingleNode("SourceIP");            //Selects the SouceIP field in XMLDoc
            FileMsg.setSourceIp(TempNode.InnerText);                    //Places SourceIP value in the FileMsg

            TempNode = MsgNode.SelectSingleNode("DestIP");
            FileMsg.setDestIp(TempNode.InnerText);

            // Empty text leaves the setter uncalled. Non-numeric text throws FormatException and
            // values outside the int range throw OverflowException, and both skip the message.
            TempNode = MsgNode.SelectSingleNode("Number");
            if (TempNode.InnerText != "")
                FileMsg.setOperation_No(Convert.ToInt32(TempNode.InnerText));

            TempNode = MsgNode.SelectSingleNode("Type");
            FileMsg.setType(TempNode.InnerText);

            TempNode = MsgNode.SelectSingleNode("Name");
            FileMsg.setFileName(TempNode.InnerText);

            TempNode = MsgNode.SelectSingleNode("SourceDir");
            FileMsg.setSourceDir(TempNode.InnerText);

            TempNode = MsgNode.SelectSingleNode("DestDir");
            FileMsg.setDestDir(TempNode.InnerText);

            TempNode = MsgNode.SelectSingleNode("Time");
            FileMsg.setTime(TempNode.InnerText);

            TempNode = MsgNode.SelectSingleNode("ChunkCount");
            if (TempNode.InnerText != "")
                FileMsg.setChunkCount(Convert.ToInt32(TempNode.InnerText));

            TempNode = MsgNode.SelectSingleNode("Contents");
            FileMsg.setFileData(TempNode.InnerText);

            TempNode = MsgNode.SelectSingleNode("SendFlag");
            if (TempNode.InnerText != "")
                FileMsg.setSendFlag(Convert.ToInt32(TempNode.InnerText));

            TempNode = MsgNode.SelectSingleNode("ObjType");
            FileMsg.setObjType(TempNode.InnerText);

            TempNode = MsgNode.SelectSingleNode("OperationType");
            FileMsg.setOperationType(TempNode.InnerText);

            TempNode = MsgNode.SelectSingleNode("FileCount");
            if (TempNode.InnerText != "")
                FileMsg.setFileCount(Convert.ToInt32(TempNode.InnerText));

            // The Error element is read first so that on Failure the prefix error text below
            // replaces it.
            TempNode = MsgNode.SelectSingleNode("Error");
            FileMsg.setError(TempNode.InnerText);

            // Status comes from the prefix kind, not from the Status argument.
            FileMsg.setStatus(this.MessageType);
            

            if (MessageType == "Failure")
                FileMsg.setError(Error);
        }

        /*
         * Method: enQFileMessage()
         * Input: NULL
         * Output: returns true on success
         * Description: this method is used to enqueue the file transfer request message to the FileController.
         * Calls the static method pushInQ of FileController.
         *
         */

        public Boolean enQFileMessage()
        {
            // Returns true on every path. A failure can only surface as an exception from pushInQ.
            FileController.pushInQ(FileMsg);
            return true;
        }

        /**
        * Method : extractSubDirectories
        * Input : NULL
        * Description : An auxilliary method to extract the subdirectories when receiving the
        * DirectoryInfo Message
        * Output : Null
        **/
        private void extractSubDirectories()
        {
            // This writes to the RepMsg field, not to the parameter of extractMessage, so it
            // relies on processMessage having passed that same field.
            TempNode = MsgNode.SelectSingleNode("SubDirectories");
            String TempData = TempNode.InnerText;

            if (TempData != "")     //Extracts only if there are subdirectories
            {
                String TempFile = "";

                ArrayList SubDirs = new ArrayList();
                // Every entry must end with "*", the last one included. "a*b*" gives [a, b], while
                // "a*b" throws at "b" and the whole message is skipped.
                while (TempData != "")
                {
                    getParam(ref TempData, ref TempFile, "*");
                    SubDirs.Add(TempFile);
                }
                RepMsg.setSubDirectories(SubDirs);
            }
        }

        /**
        * Method : extractFiles
        * Input : NULL
        * Description : An auxilliary method to extract the files when receiving the
        * DirectoryInfo Message
        * Output : Null
        **/
        private void extractFiles()
        {
            TempNode = MsgNode.SelectSingleNode("Files");
            String TempData = TempNode.InnerText;

            if (TempData != "")     //Extracts only if there are files
            {
                String TempFile = "";

                ArrayList Files = new ArrayList();
                while (TempData != "")
                {
                    getParam(ref TempData, ref TempFile, "*");
                    Files.Add(TempFile);
                }
                RepMsg.setFiles(Files);
            }
        }

        /**
        * Method : extractFileInfo
        * Input : NULL
        * Description : An auxilliary method to extract the FileInfo when receiving the
        * DirectoryInfo Message
        * Output : Null
        **/
        private void extractFileInfo()
        {
            // Every child of DirInfo is read as one entry and must have Name, LastModified and
            // Size children.
            TempNode = MsgNode.SelectSingleNode("DirInfo");

            ArrayList Info = new ArrayList();
            if (TempNode.HasChildNodes == true)
            {
                foreach (XmlNode TempInfoNode in TempNode)
                {
                    XmlNode TempFileNode;
                    File_Info TempFile = new File_Info();

                    TempFileNode = TempInfoNode.SelectSingleNode("Name");
                    TempFile.setName(TempFileNode.InnerText);

                    TempFileNode = TempInfoNode.SelectSingleNode("LastModified");
                    if (TempFileNode.InnerText != "")
                        TempFile.setDateTime(Convert.ToDateTime(TempFileNode.InnerText));

                    TempFileNode = TempInfoNode.SelectSingleNode("Size");
                    if (TempFileNode.InnerText != "")
                        TempFile.setSize(Convert.ToInt32(TempFileNode.InnerText));
                    Info.Add(TempFile);
                }
            }
            // DirectoryInfo is always set, even to an empty list, whereas Files and SubDirectories
            // stay unset when their text is empty.
            RepMsg.setDirectoryInfo(Info);
        }

        /**
        * Method : extractMessage
        * Input : RepMsg is of type Reportingessage and is a place holder for the ReportingMessage Object
        * Description : This method extracts the reporting service message data into RepMsg
        * Output : Null
        **/
        public void extractMessage(ReportingMessage RepMsg,String Error,String Status)
        {
            TempNode = MsgNode.SelectSingleNode("Command");
            RepMsg.setCommand(TempNode.InnerText);

            TempNode = MsgNode.SelectSingleNode("SourceIP");
            RepMsg.setSourceIP(TempNode.InnerText);

            TempNode = MsgNode.SelectSingleNode("DestIP");
            RepMsg.setDestIP(TempNode.InnerText);

            TempNode = MsgNode.SelectSingleNode("SourcePath");
            RepMsg.setSourcePath(TempNode.InnerText);

            TempNode = MsgNode.SelectSingleNode("DestPath");
            RepMsg.setDestPath(TempNode.InnerText);

            // Convert.ToBoolean accepts only "True" or "False", ignoring case. Anything else
            // throws FormatException.
            TempNode = MsgNode.SelectSingleNode("RollBackStatus");
            if (TempNode.InnerText != "")
                RepMsg.setRollBackStatus(Convert.ToBoolean(TempNode.InnerText));

            // These helpers fill the RepMsg field, not the RepMsg parameter.
            extractSubDirectories();
            extractFiles();
            extractFileInfo();

            TempNode = MsgNode.SelectSingleNode("SystemTime");
            if (TempNode.InnerText != "")
                RepMsg.setSystemTime(Convert.ToDateTime(TempNode.InnerText));

            TempNode = MsgNode.SelectSingleNode("MsgFrom");
            if (TempNode.InnerText != "")
                RepMsg.setMsgFrom(Convert.ToInt32(TempNode.InnerText));

            TempNode = MsgNode.SelectSingleNode("MsgType");
            if (TempNode.InnerText != "")
                RepMsg.setMsgType(Convert.ToInt32(TempNode.InnerText));

            TempNode = MsgNode.SelectSingleNode("Message");
            RepMsg.setMsg(TempNode.InnerText);

            // For Success and Failure prefixes the MsgFrom, MsgType and Message values read from
            // the XML are replaced. They survive only for any other prefix.
            if (this.MessageType == "Success")
            {
                RepMsg.setMsgFrom((int) ReportingMessageRef.UISENDERS.Communication);
                RepMsg.setMsgType((int) ReportingMessageRef.MessageType.eLOG);
                RepMsg.setMsg(Status);
            }
            else if (this.MessageType == "Failure")
            {
                RepMsg.setMsgFrom((int) ReportingMessageRef.UISENDERS.Communication);
                RepMsg.setMsgType((int) ReportingMessageRef.MessageType.eERROR);
                RepMsg.setMsg(Error);
            }
        }

        /*
         * Method: enQReportingMessage()
         * Input: NULL
         * Output: returns true on success
         * Description: this method is used to enqueue the Reporting message to the ReportingRecVQ.
         * Calls the enQ method of the ReportingQueue.
         *
         */

        public Boolean enQReportingMessage()
        {
            ReportingQueue.enQ(RepMsg);
            return true;
        }

        /**
        * Method : extractRegChildren()
        * Input : NULL
        * Description : An auxilliary method to extract the children keys of a regsitry key
        * Output : Null
        **/
        private void extractRegChildren()
        {
            TempNode = MsgNode.SelectSingleNode("Children");
            String TempData = TempNode.InnerText;

            if (TempData != "")     //Extracts only if there are children
            {
                String TempFile = "";

                ArrayList Children = new ArrayList();
                while (TempData != "")
                {
                    getParam(ref TempData, ref TempFile, "*");
                    Children.Add(TempFile);
                }
                RegMsg.regkeyObject.Children = Children;
            }
        }

        /**
        * Method : extractRegEntryTypes()
        * Input : NULL
        * Description : An auxilliary method to extract the types of registry keys when receiving the
        * Registry services message
        * Output : Null
        **/
        private void extractRegEntryTypes()
        {
            TempNode = MsgNode.SelectSingleNode("EntryTypes");
            String TempData = TempNode.InnerText;

            if (TempData != "")     //Extracts only if there are entry types
            {
                String TempFile = "";

                ArrayList Types = new ArrayList();
                while (TempData != "")
                {
                    getParam(ref TempData, ref TempFile, "*");
                    Types.Add(TempFile);
                }
                RegMsg.regkeyObject.entryTypes = Types;
            }
        }

        /**
        * Method : extractRegEntryNames()
        * Input : NULL
        * Description : An auxilliary method to extract the names of entries when receiving the
        * Registry services message
        * Output : Null
        **/
        private void extractRegEntryNames()
        {
            TempNode = MsgNode.SelectSingleNode("EntryNames");
            String TempData = TempNode.InnerText;

            if (TempData != "")     //Extracts only if there are entry names
            {
                String TempFile = "";

                ArrayList Names = new ArrayList();
                while (TempData != "")
                {
                    getParam(ref TempData, ref TempFile, "*");
                    Names.Add(TempFile);
                }
                RegMsg.regkeyObject.entryNames = Names;
            }
        }

        /**
        * Method : extractRegEntryValues()
        * Input : NULL
        * Description : An auxilliary method to extract the values of the registry entries when receiving the
        * Registry services message
        * Output : Null
        **/
        private void extractRegEntryValues()
        {
            TempNode = MsgNode.SelectSingleNode("EntryValues");
            String TempData = TempNode.InnerText;

            if (TempData != "")     //Extracts only if there are entry values
            {
                String TempFile = "";

                ArrayList Values = new ArrayList();
                while (TempData != "")
                {
                    getParam(ref TempData, ref TempFile, "*");
                    Values.Add(TempFile);
                }
                RegMsg.regkeyObject.entryValues = Values;
            }
        }

        /**
        * Method : extractMessage
        * Input : RegMsg is of type RegistryMessage and is a place holder for the RegistryMessage Object
        * Description : This method extracts the registry service message data into RegMsg
        * Output : Null
        **/
        public void extractMessage(RegistryMessage RegMsg, String Error, String Status)
        {
            TempNode = MsgNode.SelectSingleNode("SourceIP");            //Selects the SouceIP field in XMLDoc
            RegMsg.sourceIP = TempNode.InnerText;                    //Places SourceIP value in the RegMsg

            TempNode = MsgNode.SelectSingleNode("DestIP");
            RegMsg.destinationIP = TempNode.InnerText;

            // Number stays text here, while the file path parses it as an int.
            TempNode = MsgNode.SelectSingleNode("Number");
            RegMsg.operationID = TempNode.InnerText;

            TempNode = MsgNode.SelectSingleNode("Type");
            // The enum cast accepts any int, including one with no named RegEnumMsg member.
            if (TempNode.InnerText != "")
                RegMsg.messageType = (RegEnumMsg)Convert.ToInt32(TempNode.InnerText);

            TempNode = MsgNode.SelectSingleNode("Name");
            RegMsg.fileName = TempNode.InnerText;

            TempNode = MsgNode.SelectSingleNode("Contents");
            RegMsg.fileContent = TempNode.InnerText;

            TempNode = MsgNode.SelectSingleNode("ErrorType");
            if (TempNode.InnerText != "")
                RegMsg.errorMsgType = (RegEnumErr)Convert.ToInt32(TempNode.InnerText);

            TempNode = MsgNode.SelectSingleNode("ErrorText");
            RegMsg.errorText = TempNode.InnerText;

            TempNode = MsgNode.SelectSingleNode("KeyName");
            RegMsg.regkeyObject.keyName = TempNode.InnerText;

            TempNode = MsgNode.SelectSingleNode("ValueCount");
            if (TempNode.InnerText != "")
                RegMsg.regkeyObject.valueCount = Convert.ToInt32(TempNode.InnerText);

            // These helpers fill RegMsg.regkeyObject through the field, not through the parameter.
            this.extractRegChildren();
            this.extractRegEntryTypes() ;
            this.extractRegEntryNames() ;
            this.extractRegEntryValues() ;

            RegMsg.commStatus = this.MessageType;

            // errorText from ErrorText is replaced by the prefix error text only on Failure, so
            // this must come after the XML read.
            if (MessageType == "Failure")
                RegMsg.errorText = Error;
        }

        /*
         * Method: enQRegistryMessage()
         * Input: NULL
         * Output: returns true on success
         * Description: this method is used to enqueue the Registry Request Message to the RegistryRecVQ.
         * Calls the enqueue method of the RegistryController.
         *
         */

        public Boolean enQRegistryMessage()
        {
            Reg.enqueue(RegMsg);
            return true;
        }

        /*
         * Method: nextMessageToken()
         * Input: TempMsg, StartPos, Del
         * Output: Strings
         * Description: Returns the message Token T
         *
         */

        public String nextMessageToken(String TempMsg, int StartPos, String Delim)
        {
            // The second Substring argument is a length, and with StartPos 0 the delimiter's index
            // equals the token length, so the token is everything before the first Delim. When
            // Delim is absent IndexOf gives -1 and Substring throws ArgumentOutOfRangeException,
            // which receiveProcess catches as an ArgumentException.
            String Param = TempMsg.Substring(StartPos, TempMsg.IndexOf(Delim, StartPos));
            return Param;
        }

        /*
         * Method: getParam()
         * Input: TempMsg, Param, Delim
         * Output: TempMsg is passed by Reference and its updated to  accessed outside the function
         * Description:: Method gets the next message token from the message string and modifies it(by reference) 
         * to exclude the token
         *
         */

        public void getParam(ref String TempMsg, ref String Param, String Del)
        {
            // Del must be a single character, because the remainder starts one position past the
            // delimiter. For example "Success:Done:<Msg/>" with ":" gives Param "Success" and
            // leaves "Done:<Msg/>".
            Param = nextMessageToken(TempMsg, 0, Del);

            TempMsg = TempMsg.Substring(TempMsg.IndexOf(Del, 0) + 1,
                                TempMsg.Length - (TempMsg.IndexOf(Del, 0) + 1));
        }

        /*
         * Method: getFileMessage()
         * Input: NULL
         * Output: FileMessage object is returned
         * Description:: Method returns the extracted file message
         *
         */
        public FileMessage getFileMessage()
        {
            // Returns whatever File message was extracted last. The receive thread replaces it
            // with each new File message.
            return FileMsg; //FileMsg, Temp object contains the information extracted 
        }

        /*
         * Method: getReportingMessage()
         * Input: NULL
         * Output: ReportingMessage object is returned
         * Description:: Method returns the extracted reporting message
         *
         */
        public ReportingMessage getReportingMessage()
        {
            return RepMsg;
        }



        /*
         * Method: getRegistryMessage()
         * Input: NULL
         * Output: RegistryMessage object is returned
         * Description:: Method returns the extracted registry message
         *
         */
        public RegistryMessage getRegistryMessage()
        {
            return RegMsg;
        }
    }
}
