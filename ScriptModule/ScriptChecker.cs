using System;
using System.Xml;
using System.Xml.Schema;

namespace ScriptModule
{
    //
    // Summary:
    //      As the class name suggests, this class check the script from the given file.
    //      It validates the file against its XML schema. If the file matches its schema,
    //      it's a valid input file. All the further opearations will based on this guarantee.
    //
    public class ScriptChecker
    {
        private XmlTextReader xr;
        private XmlValidatingReader xsd;
        private String errormsg = "";

        public ScriptChecker()
        {
            xr = null;
            xsd = null;
        }

        #region Summary
        // Summary:
        //      This function is used to open the script file for reading.
        // Parameter:
        //      filename: The script file name and path.
        // Return:
        //      true if open the script file successfully.
        #endregion
        public bool OpenFile(String filename)
        {
            try
            {
                // Open the specified file
                xr = new XmlTextReader(filename);
                // DTDs are ignored so the check relies only on the XML schema named in the header.
                xr.DtdProcessing = DtdProcessing.Ignore;
            }
            catch (Exception e)
            {
                // Messages are appended rather than replaced, so a failed open leaves its text
                // ahead of any later check output.
                this.errormsg += e.Message;
                return false;
            }

            return true;
        }

        #region Summary
        // Summary:
        //      This function is used to pre-check the script header of the
        //      input XML file.
        // Parameter:
        //      filename: The script file name and path.
        // Return:
        //      true if the script header is the expected one.
        #endregion
        public bool PreCheck(String filename)
        {
            // PreCheck loads the file separately from xr, so it can run before or after OpenFile.
            this.errormsg = "";
            try
            {
                //load the file
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(filename);

                //check the script header
                XmlNodeList nodes = doc.GetElementsByTagName("Script");
                // Throws, and is caught as an error, when there is no Script element; only the
                // first Script element is checked.
                XmlAttributeCollection attrcol = nodes[0].Attributes;

                // Exactly two attributes are allowed: the xsi namespace and the schema location; a
                // missing one throws and is reported through the catch.
                if (attrcol.Count != 2
                    || !attrcol["xmlns:xsi"].Value.Equals("http://www.w3.org/2001/XMLSchema-instance")
                    || !attrcol["xsi:noNamespaceSchemaLocation"].Value.Equals("XMLSchema1.xsd"))
                {
                    this.errormsg += "Wrong Script Header";
                    return false;
                }
            }
            catch (Exception e)
            {
                this.errormsg += e.Message;
                return false;
            }
            return true;
        }

        #region Summary
        // Summary:
        //		This function is the checking part of the class.
        //		It validates the structure of the input file using its XML schema.
        #endregion
        public bool check()
        {
            try
            {
                // Requires a successful OpenFile; with xr null the constructor throws and xr.Close
                // in the handler throws again out of check.
                xsd = new XmlValidatingReader(xr);
                xsd.ValidationType = ValidationType.Schema;
                // Cleared after the reader is built, so messages from OpenFile or PreCheck are
                // discarded here.
                this.errormsg = "";
                // Set the validation event handler
                xsd.ValidationEventHandler += new ValidationEventHandler(MyValidationEventHandler);

                // Read XML data
                while (xsd.Read()) ;
            }
            catch (System.UnauthorizedAccessException e)
            {
                this.errormsg += e.Message;
                xr.Close();
                xsd.Close();
                return false;
            }
            catch (Exception e)
            {
                this.errormsg += e.Message;
                xr.Close();
                xsd.Close();
                return false;
            }
            xr.Close();
            xsd.Close();
            // Any handler message, warning or error, makes the file invalid.
            if (this.errormsg.CompareTo("") != 0)
                return false;
            return true;
        }

        #region Summary
        // Summary:
        //	Collects any warning or error messages.
        #endregion
        public void MyValidationEventHandler(object sender, ValidationEventArgs args)
        {
            // Each message ends with a newline so several validation messages stay on separate
            // lines.
            errormsg = errormsg + args.Message + "\n";
        }

        #region Summary
        // Summary:
        //	Gives any warning or error messages.
        // Return:
        //	error/warning messages
        #endregion
        public String getErrorMessage()
        {
            return this.errormsg;
        }
    }//end class
}//end namespace
