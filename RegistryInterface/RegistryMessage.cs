using System;

/////////////////////////////////////////////////////////////////////
// RegistryMessage.cs - Defines the schema for a message to         //
// be passed between different modules of the Registry             //
/////////////////////////////////////////////////////////////////////

namespace RegistryInterface
{
    /////////////////////////////////////////////////////////////////////////
    // enum declarations for error constants
    // these constants are used while sending errors from remote to local repository package
    // and vice-versa

    public enum RegEnumErr
    {
        /// <summary>
        /// Members take the values 0 to 13 in declaration order; errorMsgType treats the last one
        /// as the upper bound.
        /// </summary>
        NO_ERROR,
        COPY_REQUEST_ERROR,
        COPY_REPLY_ERROR,
        MATCH_REQUEST_ERROR,
        MATCH_REPLY_ERROR,
        RETRIEVE_REQUEST_ERROR,
        RETRIEVE_REPLY_ERROR,
        BACKUP_REQUEST_ERROR,
        BACKUP_REPLY_ERROR,
        RESTORE_REQUEST_ERROR,
        RESTORE_REPLY_ERROR,
        ROLLBACK_REQUEST_ERROR,
        ROLLBACK_REPLY_ERROR,
        UNKNOWN_ERROR
    }
    /////////////////////////////////////////////////////////////////////////
    // enum declarations for message constants
    // these constants are used while sending messages from remote to local repository package
    // and vice-versa

    public enum RegEnumMsg
    {
        /// <summary>
        /// Values run 0 to 14 in declaration order; messageType uses UNKNOWN_MESSAGE as the upper
        /// bound.
        /// </summary>
        COPY_REQUEST,
        COPY_REPLY,
        MATCH_REQUEST,
        MATCH_REPLY,
        RETRIEVE_VALUES_REQUEST,
        RETRIEVE_VALUES_REPLY,
        RETRIEVE_CHILDREN_REQUEST,
        RETRIEVE_CHILDREN_REPLY,
        BACKUP_REQUEST,
        BACKUP_REPLY,
        RESTORE_REQUEST,
        RESTORE_REPLY,
        ROLLBACK_REQUEST,
        ROLLBACK_REPLY,
        UNKNOWN_MESSAGE
    }

    /////////////////////////////////////////////////////////////////////////
    // class declaration for RegistryMessage
    public class RegistryMessage
    {
        #region private members
        private string _sourceIP;      // source package's IP address
        private string _destinationIP; // destination package's IP address
        private string _operationID;   // unique ID to identify every operation individually
        private string _fileName;      // name of the file passed through the message
        private string _fileContent;   //  content of the data passed through the message

        private RegEnumErr _errorMsgType;            // error message type
        private string _errorText;     // error message text which describes the error

        private RegEnumMsg _messageType;             // message type
        private RegKeyObject _regkeyObject;          // object to retrieve registry keys' information remotely
        private string _commStatus;    // Communication: Success, Failure, Don't Care in dependency stage
        #endregion private members

        #region Class Constructor
        // default class constructor to initialize all the private objects to their default values
        public RegistryMessage()
        {
            _sourceIP = "localhost";
            _destinationIP = "localhost";
            _operationID = "0";
            // Built from the defaults, so a new message is named "localhostlocalhost0"; later
            // changes to the IPs or operation ID do not update it.
            _fileName = _sourceIP + _destinationIP + _operationID;
            _fileContent = "";

            _messageType = RegEnumMsg.UNKNOWN_MESSAGE;
            _regkeyObject = new RegKeyObject();
            // Copies the destination once; setting destinationIP later does not reach the key
            // object.
            _regkeyObject.destinationIP = _destinationIP;

            _errorText = "";
            _errorMsgType = RegEnumErr.NO_ERROR;

            // Must be one of the three strings commStatus accepts.
            _commStatus = "DontCare";
        }
        #endregion Class Constructor

        #region public properties
        // commStatus property to set and get communication status
        public string commStatus
        {
            get { return _commStatus; }
            set
            {
                // Comparison is ordinal and case-sensitive, so "success", null or any other text
                // is stored as "DontCare".
                if (value != "Success" && value != "Failure" && value != "DontCare")
                    _commStatus = "DontCare";
                else
                    _commStatus = value;
            }
        }

        // sourceIP property to set and get source IP address
        public string sourceIP
        {
            get { return _sourceIP; }
            set { _sourceIP = value; }
        }

        // destinationIP property to set and get destination IP address
        public string destinationIP
        {
            get { return _destinationIP; }
            set { _destinationIP = value; }
        }

        // operationID property to set and get unique operation ID
        public string operationID
        {
            get { return _operationID; }
            set
            {
                // Anything Convert.ToInt32 rejects, such as "abc", "" or "3000000000" (past Int32
                // range), becomes "0"; an accepted string is stored as given, so " 7" keeps its
                // space.
                if (!isValidOperationID(value))
                    _operationID = "0";
                else
                    _operationID = value;
            }
        }

        // errorMsgType property to set and get error message type
        public RegEnumErr errorMsgType
        {
            get { return _errorMsgType; }
            set
            {
                // An enum variable can hold any integer through a cast, so values outside the
                // declared members map to UNKNOWN_ERROR. The check relies on UNKNOWN_ERROR staying
                // the last member.
                if (value < 0 || value > RegEnumErr.UNKNOWN_ERROR)
                    _errorMsgType = RegEnumErr.UNKNOWN_ERROR;
                else
                    _errorMsgType = value;
            }
        }

        // errorText property to set and get error message text
        public string errorText
        {
            get { return _errorText; }
            set { _errorText = value; }
        }

        // fileName property to set and get file Name
        public string fileName
        {
            get { return _fileName; }
            set
            {
                // An invalid name is rebuilt from the current sourceIP, destinationIP and
                // operationID, so source "a", destination "b" and ID "5" give "ab5".
                if (!isValidString(value))
                    _fileName = _sourceIP + _destinationIP + _operationID;
                else
                    _fileName = value;
            }
        }

        // fileContent property to set and get content of the data
        public string fileContent
        {
            get { return _fileContent; }
            set { _fileContent = value; }
        }

        // messageType property to set and get message type
        public RegEnumMsg messageType
        {
            get { return _messageType; }
            set
            {
                // Same bound as errorMsgType: UNKNOWN_MESSAGE must stay last, or members added
                // after it would be folded into it.
                if (value < 0 || value > RegEnumMsg.UNKNOWN_MESSAGE)
                    _messageType = RegEnumMsg.UNKNOWN_MESSAGE;
                else
                    _messageType = value;
            }
        }

        // RegKeyObject property to set and get local/remote registry keys
        public RegKeyObject regkeyObject
        {
            get { return _regkeyObject; }
            set
            {
                // Null is replaced by a new RegKeyObject whose destinationIP is "localhost", not
                // this message's destinationIP.
                if (value == null)
                    _regkeyObject = new RegKeyObject();
                else
                    _regkeyObject = value;
            }
        }
        #endregion public properties

        #region private methods
        // method to verify IP Address
        private bool IsValidIP(string ipaddr)
        {
            if (!isValidString(ipaddr))
                return false;
            string[] digits = ipaddr.Split('.');
            if (digits.Length != 4)
                return false;

            foreach (string i in digits)
            {
                if (i.Length > 3)
                    return false;
                try
                {
                    int value = Convert.ToInt32(i);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }
        // method to check whether the string is empty or not
        private bool isValidString(String str)
        {
            return !((str == null) || (str == "") || (str == " "));
        }
        // method to verify OperationID
        private bool isValidOperationID(String str)
        {
            if (!isValidString(str))
                return false;

            try
            {
                int value = Convert.ToInt32(str);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        #endregion private methods
    }
}
