using System;
using System.Collections;

/////////////////////////////////////////////////////////////////////
// RegKeyObject.cs - Defines the schema for a registry key          //
/////////////////////////////////////////////////////////////////////

namespace RegistryInterface
{
    public class RegKeyObject
    {
        #region private members
        private string _destinationIP;     // destination to store the registry key
        private string _keyName;           // name of the registry key
        private int _valueCount;                         // count of Properties in the registry key
        private ArrayList _entryNames;                   // ArrayList to store names of each property
        private ArrayList _entryTypes;                   // ArrayList to store types of each property
        private ArrayList _entryValues;                  // ArrayList to store values of each property
        private ArrayList _children;                     // ArrayList to store names of child registry keys
        #endregion private members

        #region Constructor
        // default constructor
        public RegKeyObject()
        {
            _destinationIP = "localhost";
            _keyName = "root";
            _valueCount = 0;
            _entryNames = new ArrayList();
            _entryTypes = new ArrayList();
            _entryValues = new ArrayList();
            _children = new ArrayList();
        }
        #endregion  Constructor

        #region public properties
        public ArrayList Children
        {
            get { return _children; }
            set
            {
                if (value != null)
                    _children = value;
                else
                    _children = new ArrayList();
            }
        }
        public string destinationIP
        {
            get { return _destinationIP; }
            set { _destinationIP = value; }
        }
        public string keyName
        {
            get { return _keyName; }
            set
            {
                // Null or empty names fall back to "root", the constructor's default; a single
                // space is kept as the name.
                if (value == "" || value == null)
                    _keyName = "root";
                else
                    _keyName = value;
            }
        }
        public int valueCount
        {
            get { return _valueCount; }
            set
            {
                // Negative counts are clamped to 0; the count is not checked against the entry
                // lists.
                if (value < 0)
                    _valueCount = 0;
                else
                    _valueCount = value;
            }
        }
        public ArrayList entryNames
        {
            get { return _entryNames; }
            set
            {
                // A null or empty list is replaced by a fresh empty list, so the caller's list
                // object is kept only when it has at least one item.
                if (value == null || value.Count == 0)
                    _entryNames = new ArrayList();
                else
                    _entryNames = value;
            }
        }
        public ArrayList entryTypes
        {
            get { return _entryTypes; }
            set
            {
                if (value == null || value.Count == 0)
                    _entryTypes = new ArrayList();
                else
                    _entryTypes = value;
            }
        }
        public ArrayList entryValues
        {
            get { return _entryValues; }
            set
            {
                if (value == null || value.Count == 0)
                    _entryValues = new ArrayList();
                else
                    _entryValues = value;
            }
        }
        #endregion public properties

        #region public methods
        // method to return path of a given registry key
        public String getKeyPath()
        {
            // Returns the key name up to its last backslash, so "HKLM\Software\App" gives
            // "HKLM\Software". A name with no backslash, including the default "root", is
            // returned whole.
            if (_keyName.LastIndexOf("\\") == -1)
                return _keyName;
            else
                return _keyName.Substring(0, _keyName.LastIndexOf("\\"));
        }
        #endregion public methods

        #region private methods
        // method to verify IP Address
        private bool IsValidIP(string ipaddr)
        {
            // Accepts exactly four dot-separated parts, each at most three characters that
            // Convert.ToInt32 can parse; an empty part, as in "1..2.3", throws FormatException and
            // gives false.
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
            // Only null, "" and a single space count as empty; two spaces or a tab pass.
            return !((str == null) || (str == "") || (str == " "));
        }

        #endregion private methods
    }
}
