using System;
using System.Collections;
using System.Xml;
using System.Xml.Schema;

namespace ScriptModule
{
    //
    // Summary:
    //      As the class name suggests, this class read the
    //      script from the input file. This file has to be
    //      checked by ScriptChecker.check() before this class
    //      is used. The results from this class is given to
    //      ScriptWrapper.addFileOper and ScriptWrapper.addRegOper.
    // SEE ALSO:
    //      Please come and see ScriptChecker.check() function.
    //
    public class ScriptReader
    {
        private XmlDocument ScriptInput;
        private XmlTextReader ScriptFile;

        private String errMessage;

        public ScriptReader()
        {
            ScriptFile = null;
            ScriptInput = null;
            errMessage = "";
        }

        #region Summary
        // Parameter:
        // path: is the path to the script file
        // Return: true if open the path successfully
        #endregion
        public bool OpenFile(String path)
        {
            try
            {
                // Open the specified file
                ScriptFile = new XmlTextReader(path);
                // With no resolver, external entities and DTD references in the script are not
                // fetched while loading.
                ScriptFile.XmlResolver = null;

                // Open a new document that uses the XMLTextReader ScriptFile
                this.ScriptInput = new XmlDocument();
                ScriptInput.Load(ScriptFile);
                // The reader is closed once the document is loaded, but the field stays non-null;
                // ReadXML relies on that to know OpenFile succeeded.
                ScriptFile.Close();
            }
            catch (Exception e)
            {
                if (this.ScriptFile != null)
                    this.ScriptFile.Close();
                // No document is kept from a failed load, so ReadXML then returns null.
                this.ScriptInput = null;
                this.errMessage = "\nException Thrown:" + e.Message;

                return false;
            }

            return true;
        }

        #region Summary
        // Parameter:
        // sw: -- collects the file and registry tasks read from the script
        // Return: an ArrayList of tasks
        #endregion
        public ArrayList ReadXML(ScriptWrapper sw)
        {
            // Returns null without setting a message when OpenFile has not succeeded or sw is
            // missing, so the caller cannot tell this from a parse failure by the message alone.
            if (this.ScriptInput == null || this.ScriptFile == null || sw == null)
                return null;

            try
            {
                XmlNodeList list = this.GetNodes("Task");

                XmlNode child;
                foreach (XmlNode node in list)
                {
                    // The loop stops before the last child, so a Type element placed last in a
                    // Task is never seen; Type is expected first, with the fields after it.
                    child = node.FirstChild;

                    // Only the first Type that names File or Reg is processed, then the loop
                    // breaks; any Type with another value is skipped and the Task adds nothing.
                    for (; child != node.LastChild; child = child.NextSibling)
                    {
                        if (child.Name.Equals("Type")
                            && child.InnerText.Equals("File"))
                        {
                            // One malformed Task makes the whole read return null, though earlier
                            // Tasks may already have been added to sw.
                            if (!ProcessFNode(sw, child))
                                return null;
                            else
                                break;
                        }
                        if (child.Name.Equals("Type")
                            && child.InnerText.Equals("Reg"))
                        {
                            if (!ProcessRNode(sw, child))
                                return null;
                            else
                                break;
                        }
                    }
                }
                // Returns the collector's whole list, which also holds any tasks added to sw
                // before this call.
                return sw.getTaskList();
            }
            catch (Exception e)
            {
                this.errMessage = "\nException Thrown: " + e.Message;
                return null;
            }
        }
        public String getErrorMessage()
        {
            return this.errMessage;
        }

        #region Summary
        // Summary:
        // tagname: in this case, <Task> tags are what we read from
        // Return: an array of <Task> tags
        #endregion
        private XmlNodeList GetNodes(String tagname)
        {
            return ScriptInput.GetElementsByTagName(tagname);
        }

        private bool ProcessFNode(ScriptWrapper sw, XmlNode node)
        {
            String FCommand = "";
            // Fields are read by position, not by name: Command, LocalIP, RemoteIP, SDir, DDir
            // must follow Type in this exact order, then only File elements may follow.
            node = node.NextSibling;
            if (node.Name.Equals("Command"))
                FCommand = node.InnerText;
            else
            {
                this.errMessage = "<Command> not found";
                return false;
            }

            String LIP = "";
            node = node.NextSibling;
            if (node.Name.Equals("LocalIP"))
                LIP = node.InnerText;
            else
            {
                this.errMessage = "<LocalIP> not found";
                return false;
            }
            String RIP = "";
            node = node.NextSibling;
            if (node.Name.Equals("RemoteIP"))
                RIP = node.InnerText;
            else
            {
                this.errMessage = "<RemoteIP> not found";
                return false;
            }
            String SDir = "";
            node = node.NextSibling;
            if (node.Name.Equals("SDir"))
                SDir = node.InnerText;
            else
            {
                this.errMessage = "<SDir> not found";
                return false;
            }
            String DDir = "";
            node = node.NextSibling;
            if (node.Name.Equals("DDir"))
                DDir = node.InnerText;
            else
            {
                this.errMessage = "<DDir> not found";
                return false;
            }
            ArrayList Fpat = new ArrayList();
            // Every remaining sibling must be a File; zero File elements still gives a task with
            // an empty pattern array.
            while ((node = node.NextSibling) != null)
                if (node.Name.Equals("File"))
                    Fpat.Add(node.InnerText);
                else
                {
                    this.errMessage = "<File> not found";
                    return false;
                }
            sw.addFileOper(LIP, RIP, SDir, DDir, FCommand, (String[])Fpat.ToArray(typeof(String)));
            return true;
        }

        private bool ProcessRNode(ScriptWrapper sw, XmlNode node)
        {
            String cmd = "";
            node = node.NextSibling;
            if (node.Name.Equals("Command"))
                cmd = node.InnerText;
            else
            {
                this.errMessage = "<Command> not found";
                return false;
            }
            String LIP = "";
            node = node.NextSibling;
            // LocalIP is optional here: if the element is absent, LIP stays empty and the same
            // node is read as RemoteIP.
            if (node.Name.Equals("LocalIP"))
            {
                LIP = node.InnerText;
                node = node.NextSibling;
            }
            String RIP = "";
            if (node.Name.Equals("RemoteIP"))
                RIP = node.InnerText;
            else
            {
                this.errMessage = "<RemoteIP> not found";
                return false;
            }
            String skey = "";
            node = node.NextSibling;
            if (node.Name.Equals("SKey"))
                skey = node.InnerText;
            else
            {
                this.errMessage = "<SKey> not found";
                return false;
            }
            node = node.NextSibling;
            String RegFile = "";
            bool BRFile = false;
            if (node.Name.Equals("RegFile"))
                RegFile = node.InnerText;
            else
            {
                this.errMessage = "<RegFile> not found";
                return false;
            }
            // A non-empty RegFile means the values come from that file, so Value elements are then
            // ignored; with an empty RegFile, Value siblings are collected and any other element
            // is silently skipped.
            if (!RegFile.Equals(""))
                BRFile = true;
            ArrayList Rvalues = new ArrayList();
            if (!BRFile)
                while ((node = node.NextSibling) != null)
                    if (node.Name.Equals("Value"))
                        Rvalues.Add(node.InnerText);
            // The Rvalues array is empty, never null, when there are no Value elements.
            sw.addRegOper(LIP, RIP, skey, RegFile, cmd, (String[])Rvalues.ToArray(typeof(String)));
            return true;
        }

        public void showRTask(String cmd, String LIP, String RIP, String skey, String dkey, String RegFile, String[] Rvalues)
        {
            Console.Write("\nREG TASK\n");
            Console.Write("\nRCommand:{0}", cmd);
            Console.Write("\nLocalIP: {0}", LIP);
            Console.Write("\nRemoteIP: {0}", RIP);
            Console.Write("\nSKey: {0}", skey);
            // dkey is printed under the label RKey.
            Console.Write("\nRKey: {0}", dkey);
            Console.Write("\nRegFile: {0}", RegFile);
            Console.Write("\n\nReg Values:\n");
            for (int i = 0; i < Rvalues.Length; i++)
                Console.Write("\n{0}", Rvalues[i]);
            Console.Write("\n");
        }

        #region Summary	
        //FILE
        // LIP -- local IP address
        // RIP -- Remote IP address
        // SDir -- Source Directory
        // DDir -- Destination Directory 
        // Fpat -- Array of File Names (Can contain wild card characters);
        // Cmd -- File Operation
        #endregion
        public void showFTask(String cmd, String LIP, String RIP, String sdir, String ddir, String[] Fpat)
        {
            Console.Write("\nFILE TASK\n");
            Console.Write("\nFCommandType:{0}", cmd);
            Console.Write("\nLocalIP: {0}", LIP);
            Console.Write("\nRemoteIP: {0}", RIP);
            Console.Write("\nSDir: {0}", sdir);
            // ddir is printed under the label RDir.
            Console.Write("\nRDir: {0}", ddir);
            Console.Write("\nFile Names:\n");
            for (int i = 0; i < Fpat.Length; i++)
                Console.Write("\n{0}", Fpat[i]);
            Console.Write("\n");
        }
    }
}
