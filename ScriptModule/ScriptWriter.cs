/*
 * Builds a task script as an XmlDocument in memory and saves it to disk. The constructor loads a
 * root Script element, and each successful AddFileOper or AddRegOper call appends one Task element
 * under it. A failed check stores a message in errormsg, returns false and leaves the document
 * unchanged. WriteToFileIndented opens its own writer for each save, while WriteToFile uses the
 * writer created by OpenFile, so OpenFile must succeed first. getXmlDocString returns the current
 * markup, and getErrorMessage returns the last failure message.
 */
using System;
using System.Xml;
using System.Text; //UnicodeEncoding is defined here
using System.IO; //StringReader and StreamReader defined here
using System.Xml.Schema;

namespace ScriptModule
{
    //
    // Summary:
    //      As the class name suggests,this class writes a script in memory and
    //      save it into a .xml file with some indentations.
    //
    public class ScriptWriter
    {
        private XmlDocument doc;
        private XmlTextWriter xw;
        /// <summary>
        /// Each failure replaces this message rather than adding to it, so it only ever holds the
        /// most recent error.
        /// </summary>
        private String errormsg = "";

        public ScriptWriter()
        {
            // xw stays null until OpenFile succeeds, and only WriteToFile uses it.
            xw = null;
            doc = new XmlDocument();
            loadRoot();
        }

        #region Summary
        //This function is used to open the script file for writing
        #endregion
        public bool OpenFile(String filename)
        {
            try
            {
                // Open the specified file
                xw = new XmlTextWriter(filename, null);
            }
            catch (Exception e)
            {
                this.errormsg = e.Message;
                return false;
            }

            return true;
        }

        #region Summary
        //This function is used to load the root to the document
        #endregion
        private void loadRoot()
        {
            // The root has exactly the two attributes that ScriptChecker.PreCheck requires, so a
            // saved script passes its header check.
            string root = @"<?xml version='1.0' ?><Script xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:noNamespaceSchemaLocation=""XMLSchema1.xsd""></Script>";
            doc.Load(new StringReader(root));
        }

        #region Summary	
        //This function try to validate the parameters for a file operation and 
        //add into the memory if the parameter are intact. 
        #endregion
        public bool AddFileOper(String RIP, String LIP, String SDir, String DDir,
                           String Command, String[] files)
        {
            //validation
            if (RIP == null || LIP == null || SDir == null || DDir == null ||
                Command == null || files == null)
            {
                errormsg = "The script file operation is not intact.";
                return false;
            }
            else if (RIP.Equals("") || LIP.Equals("") || SDir.Equals("") || DDir.Equals("") ||
                     Command.Equals("") || files.Length == 0)
            {
                errormsg = "The script file operation is not intact.";
                return false;
            }

            // Elements are created with an empty namespace URI, which fits the root's
            // noNamespaceSchemaLocation.
            XmlNode mg = doc.CreateNode(XmlNodeType.Element, "Task", "");
            // Children are appended in a fixed order: Type, Command, LocalIP, RemoteIP, SDir,
            // DDir, then the File elements. ScriptReader.ProcessFNode walks siblings in this same
            // order.
            XmlNode f = doc.CreateNode(XmlNodeType.Element, "Type", "");
            f.InnerText = "File";
            mg.AppendChild(f);

            f = doc.CreateNode(XmlNodeType.Element, "Command", "");
            f.InnerText = Command;
            mg.AppendChild(f);

            f = doc.CreateNode(XmlNodeType.Element, "LocalIP", "");
            f.InnerText = LIP;
            mg.AppendChild(f);

            f = doc.CreateNode(XmlNodeType.Element, "RemoteIP", "");
            f.InnerText = RIP;
            mg.AppendChild(f);

            f = doc.CreateNode(XmlNodeType.Element, "SDir", "");
            f.InnerText = SDir;
            mg.AppendChild(f);

            f = doc.CreateNode(XmlNodeType.Element, "DDir", "");
            f.InnerText = DDir;
            mg.AppendChild(f);

            // Each pattern gets its own File element, and ScriptReader collects every trailing
            // File sibling back into an array. For example, {"*.txt", "a.log"} becomes two File
            // elements.
            for (int i = 0; i < files.Length; i++)
            {
                f = doc.CreateNode(XmlNodeType.Element, "File", "");
                f.InnerText = files[i];
                mg.AppendChild(f);
            }

            //append the element
            XmlElement root = doc.DocumentElement;
            // The Task is attached only after every check has passed, so a rejected call adds
            // nothing.
            root.AppendChild(mg);
            
            return true;
        }

        #region Summary
        //This function try to validate the parameters for a registry
        //operation and add into the memory if the parameter are intact. 
        #endregion
        public bool AddRegOper(String RIP, String LIP, String SKey, String RegFile,
                            String Command, String[] values)
        {
            //Validation
            if (RIP == null || LIP == null || SKey == null ||
                Command == null)
            {
                this.errormsg = "The script Registry operation is not intact.";
                return false;
            }
            else if (RIP.Equals("") || LIP.Equals("") || Command.Equals(""))
            {
                this.errormsg = "The script Registry operation is not intact.";
                return false;
            }

            // Either a reg file or a source key is needed. For example, RegFile null with SKey ""
            // is rejected, while RegFile "a.reg" with SKey "" is accepted.
            if (RegFile == null || RegFile.Equals(""))
                if (SKey.Equals(""))
                {
                    this.errormsg = "The script Registry operation is not intact.";
                    return false;
                }
            // The copy commands LCopyR and RCopyL need at least one value. Other commands pass
            // this check with none.
            if (Command.Equals("LCopyR") || Command.Equals("RCopyL"))
                if (values == null || values.Length == 0)
                {
                    this.errormsg = "The script Registry operation is not intact.";
                    return false;
                }

            XmlNode mg = doc.CreateNode(XmlNodeType.Element, "Task", "");
            XmlNode r = doc.CreateNode(XmlNodeType.Element, "Type", "");
            r.InnerText = "Reg";
            mg.AppendChild(r);

            r = doc.CreateNode(XmlNodeType.Element, "Command", "");
            r.InnerText = Command;
            mg.AppendChild(r);

            // LocalIP is always written here because LIP was required above, even though
            // ScriptReader.ProcessRNode also accepts a Reg task without it.
            r = doc.CreateNode(XmlNodeType.Element, "LocalIP", "");
            r.InnerText = LIP;
            mg.AppendChild(r);

            r = doc.CreateNode(XmlNodeType.Element, "RemoteIP", "");
            r.InnerText = RIP;
            mg.AppendChild(r);

            r = doc.CreateNode(XmlNodeType.Element, "SKey", "");
            r.InnerText = SKey;
            mg.AppendChild(r);

            r = doc.CreateNode(XmlNodeType.Element, "RegFile", "");
            // A null RegFile is written as empty text, which ScriptReader treats as having no reg
            // file, so it then reads the Value elements.
            if (RegFile == null)
                r.InnerText = "";
            else
                r.InnerText = RegFile;
            mg.AppendChild(r);

            // With no values, or for LMatchR, a single empty Value element is written and any
            // given values are dropped. Every Reg task therefore ends with at least one Value.
            if (values == null || values.Length == 0 || Command.Equals("LMatchR"))
            {
                r = doc.CreateNode(XmlNodeType.Element, "Value", "");
                mg.AppendChild(r);
            }
            else
            {
                for (int i = 0; i < values.Length; i++)
                {
                    r = doc.CreateNode(XmlNodeType.Element, "Value", "");
                    r.InnerText = values[i];
                    mg.AppendChild(r);
                }
            }

            //append the element
            XmlElement root = doc.DocumentElement;
            root.AppendChild(mg);
            
            return true;
        }

        #region Summary
        //This function writes the content in the memory to a script file
        //with indents.
        #endregion
        public bool WriteToFileIndented(String filename)
        {
            XmlTextWriter xmlw = null;
            try
            {
                // Open the specified file
                xmlw = new XmlTextWriter(filename, null);
                // Indented formatting applies only to this save. WriteToFile and getXmlDocString
                // produce unindented output.
                xmlw.Formatting = Formatting.Indented;
                doc.Save(xmlw);
                xmlw.Close();
            }
            catch (Exception e)
            {
                // The writer is closed on failure too, so the file handle is not held after an
                // exception.
                if (xmlw != null)
                    xmlw.Close();
                this.errormsg = e.Message;
                return false;
            }
            return true;
        }

        public bool WriteToFile()
        {
            try
            {
                //Save the file.
                doc.Save(xw);
                // The writer is closed after saving, so OpenFile must be called again before
                // another WriteToFile.
                xw.Close();
            }
            catch (Exception e)
            {
                this.errormsg = e.Message;
                if (xw != null)
                    xw.Close();
                return false;
            }
            return true;
        }

        public String getXmlDocString()
        {
            // This returns the whole document, including the root and every Task added so far.
            return doc.OuterXml;
        }

        public String getErrorMessage()
        {
            return errormsg;
        }
    }
}
