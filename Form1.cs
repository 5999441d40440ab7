/*
 * Runs one peer as a Windows Forms window and wires its services together. Main picks the
 * listening port, and the Form1 constructor creates the shared reporting queue, the file and
 * registry controllers, the extractor and a CommManager listening on that port. It also starts the
 * send loop and a recvThread whose events are bound to the form's display and confirm handlers.
 * Buttons turn the text fields into ReportingMessage or RepRegKeyObject requests; file requests go
 * out through MessageBuilder onto the send queue. When a comparison is confirmed, the resulting
 * FTask or RTask either runs through ClonerScript at once or is recorded for a script.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Communication;
using FileTransfer;
using FTPREGCOM;
using MessageBuilderRef;
using MessageExtractorRef;
using RegistryInterface;
using ReportingMessageRef;
using ScriptModule;

namespace P2PCS
{
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The first argument, if present, is the port, e.g. "P2PCS 4000" listens on 4000.
            // Otherwise the port is 3247, which is also the port of CommManager's parameterless
            // setUpServer.
            int port = args.Length > 0 ? Convert.ToInt32(args[0]) : 3247;
            Application.Run(new Form1(port));
            // The extractor's and the file controller's threads are foreground threads.
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// The peer's window: starts the parts, sends the user's requests and shows what comes back.
    /// </summary>
    public class Form1 : Form
    {
        int port;
        ReportingRecvQueue.BlockingQueue reportingQueue;
        FileController fileController;
        RegistryController registryController;
        MessageExtractor extractor;
        CommManager commManager;
        log logger;
        ClonerScript cloner;
        /// <summary>
        /// recordedTasks collects tasks while Record is checked until saveScript writes them;
        /// loadedTasks holds the last script loaded for runScript.
        /// </summary>
        ArrayList recordedTasks = new ArrayList();
        ArrayList loadedTasks = new ArrayList();

        TextBox remotePeer, localFolder, remoteFolder, fileNames, results, fileLog;
        TextBox keyName, valueNames, regFile, registryLog;
        TextBox scriptFolder, scriptName, scriptLog;
        ListBox scripts;
        CheckBox record;
        FlowLayoutPanel buttons;

        public Form1(int portNumber)
        {
            port = portNumber;
            buildWindow();

            reportingQueue = new ReportingRecvQueue.BlockingQueue();
            FtpRegCom ftpregcom = new FtpRegCom();
            fileController = new FileController(reportingQueue, ftpregcom);
            registryController = new RegistryController(ftpregcom, reportingQueue, fileController);
            // The registry controller gets this peer's listening port as text.
            registryController.sourcePort = port.ToString();
            extractor = new MessageExtractor(reportingQueue, registryController);
            commManager = new CommManager();
            // The int overload names the server channel after the port, which is what lets
            // stopServer(port) in shutDown remove it.
            commManager.setUpServer(port);
            // The transfer loop never returns, so it gets its own background thread.
            startThread(commManager.TF_XferMessage);

            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory("log");
            logger = new log(this);
            recvThread receiver = new recvThread(this, reportingQueue, registryController);
            // All handlers are attached before receiveMsg starts, so no event can be raised while
            // its handler is still missing.
            receiver.OnRemoteDirMgrEvent += showSubdirs;
            receiver.OnDisplayEvent += showFiles;
            receiver.OnCompareFileEvent += confirmFileTask;
            receiver.OnRegTreeEvent += showKey;
            receiver.OnRegCompareEvent += confirmRegTask;
            startThread(receiver.receiveMsg);
            cloner = new ClonerScript(fileController, registryController, reportingQueue);
            registryController.saveStartupRegistry();
            FormClosed += shutDown;
        }

        /// <summary>
        /// Background threads do not keep the process alive once the foreground threads end.
        /// </summary>
        static void startThread(ThreadStart work)
        {
            Thread thread = new Thread(work);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Releases the controllers, frees the listening port and closes the log file when the
        /// window closes.
        /// </summary>
        void shutDown(object sender, FormClosedEventArgs e)
        {
            fileController.shutDown();
            registryController.shutDownRegistry();
            commManager.stopServer(port);
            logger.CloseLogfile();
        }

        public int getPortNumber()
        {
            return port;
        }

        string localIP()
        {
            return new Reporting().getLocalIP(port);
        }

        void appendTo(TextBox box, string line)
        {
            // Marshals calls from worker threads onto the UI thread through BeginInvoke, which
            // queues the call and returns at once. The re-entered call then takes the else branch.
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(delegate { appendTo(box, line); }));
            else
                box.AppendText(line + Environment.NewLine);
        }

        /// <summary>
        /// These logging entry points may be called from any thread because they go through
        /// appendTo.
        /// </summary>
        public void addFileTransferLog(string msg) { appendTo(fileLog, msg); }
        public void addRegistryLog(string msg) { appendTo(registryLog, msg); }
        public void addScriptLog(string msg) { appendTo(scriptLog, msg); }

        void show(string text)
        {
            // The first Replace collapses "\r\n" to "\n" so the second does not double the "\r".
            // Both "a\nb" and "a\r\nb" become "a", Environment.NewLine, "b".
            results.Text = text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        }

        static string[] split(TextBox box)
        {
            // Commas and spaces both separate, and empty entries are dropped: "a.txt, b.txt
            // c.txt" gives three names, and an empty box gives an empty array.
            return box.Text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        // ---------------------------------------------------------------- window
        TextBox addField(TableLayoutPanel table, string label, string text)
        {
            // In a two-column table the label and the box fill one row, label on the left and box
            // stretched on the right.
            TextBox box = new TextBox();
            box.Text = text;
            box.Dock = DockStyle.Fill;
            table.Controls.Add(new Label() { Text = label, AutoSize = true });
            table.Controls.Add(box);
            return box;
        }

        static TextBox addLog(Control parent, string title)
        {
            TextBox box = new TextBox();
            box.Multiline = true;
            box.ReadOnly = true;
            box.ScrollBars = ScrollBars.Vertical;
            addTitled(parent, title, box);
            return box;
        }

        static void addTitled(Control parent, string title, Control content)
        {
            // The title row takes only the height it needs; the content row takes the rest.
            TableLayoutPanel group = new TableLayoutPanel() { ColumnCount = 1, RowCount = 2, Dock = DockStyle.Fill };
            group.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            group.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            group.Controls.Add(new Label() { Text = title, AutoSize = true });
            content.Dock = DockStyle.Fill;
            group.Controls.Add(content);
            parent.Controls.Add(group);
        }

        void addButton(string text, EventHandler click)
        {
            // The buttons flow left to right in the order added and wrap inside the panel.
            Button button = new Button() { Text = text, AutoSize = true };
            button.Click += click;
            buttons.Controls.Add(button);
        }

        void buildWindow()
        {
            Text = "P2PCS - port " + port;
            Width = 1000;
            Height = 760;

            // The first column sizes to the longest label and the second takes the remaining
            // width.
            TableLayoutPanel fields = new TableLayoutPanel() { ColumnCount = 2, Dock = DockStyle.Top, AutoSize = true };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            remotePeer = addField(fields, "Remote peer (ip:port)", "");
            localFolder = addField(fields, "Local folder", "");
            remoteFolder = addField(fields, "Remote folder", "");
            fileNames = addField(fields, "File names", "");
            keyName = addField(fields, "Registry key", "HKEY_CURRENT_USER\\Software");
            valueNames = addField(fields, "Value names", "");
            regFile = addField(fields, ".reg file (~REG)", "");
            scriptFolder = addField(fields, "Scripts folder", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts"));
            scriptName = addField(fields, "Script name", "");

            buttons = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true };
            addButton("Remote subfolders", delegate { requestListing("Subdirs"); });
            addButton("Remote files", delegate { requestListing("Files"); });
            addButton("Copy files L->R", delegate { requestFileCompare("<COPY REQUEST>", "L->R"); });
            addButton("Copy files R->L", delegate { requestFileCompare("<COPY REQUEST>", "R->L"); });
            addButton("Match folder L->R", delegate { requestFileCompare("<MATCH REQUEST>", "L->R"); });
            addButton("Match folder R->L", delegate { requestFileCompare("<MATCH REQUEST>", "R->L"); });
            addButton("Roll back remote folder", rollBackRemoteFolder);
            addButton("Roll back local folder", rollBackLocalFolder);
            addButton("Subkeys", delegate { requestKey("<GETCHILDREN>"); });
            addButton("Values", delegate { requestKey("<GETVALUES>"); });
            addButton("Copy values L->R", delegate { requestRegCompare("<GETCOPY>", "L->R"); });
            addButton("Copy values R->L", delegate { requestRegCompare("<GETCOPY>", "R->L"); });
            addButton("Match key L->R", delegate { requestRegCompare("<GETMATCH>", "L->R"); });
            addButton("Match key R->L", delegate { requestRegCompare("<GETMATCH>", "R->L"); });
            // These registry actions run on background threads, so the window is not blocked while
            // they work.
            addButton("Back up key", delegate { startThread(delegate { registryController.backUp(keyName.Text, remotePeer.Text); }); });
            addButton("Restore key", delegate { startThread(delegate { registryController.restoreKey(regFile.Text, remotePeer.Text); }); });
            addButton("Roll back key", delegate { startThread(delegate { registryController.rollBack(keyName.Text, remotePeer.Text); }); });
            addButton("Roll back to startup", delegate { startThread(delegate { registryController.rollbackToStartupState(); }); });
            addButton("List scripts", listScripts);
            addButton("Load script", loadScript);
            addButton("Run script", runScript);
            addButton("Save script", saveScript);
            record = new CheckBox() { Text = "Record", AutoSize = true };
            buttons.Controls.Add(record);

            // A TableLayoutPanel fills row by row: Results top left, Valid scripts top right, File
            // transfer log bottom left, and the stacked registry and script logs bottom right.
            TableLayoutPanel boxes = new TableLayoutPanel() { ColumnCount = 2, RowCount = 2, Dock = DockStyle.Fill };
            boxes.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            boxes.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            boxes.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            boxes.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            results = addLog(boxes, "Results");
            scripts = new ListBox();
            addTitled(boxes, "Valid scripts", scripts);
            fileLog = addLog(boxes, "File transfer log");
            TableLayoutPanel logs = new TableLayoutPanel() { ColumnCount = 1, RowCount = 2, Dock = DockStyle.Fill };
            logs.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            logs.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            registryLog = addLog(logs, "Registry log");
            scriptLog = addLog(logs, "Script log");
            boxes.Controls.Add(logs);

            // Docked controls added later are laid out first. fields therefore takes the top edge,
            // buttons sits below it, and boxes fills what remains.
            Controls.Add(boxes);
            Controls.Add(buttons);
            Controls.Add(fields);
        }

        // ---------------------------------------------------------------- files
        void sendReport(ReportingMessage msg)
        {
            // Source is this peer's address and destination is the Remote peer text, expected as
            // "ip:port". MessageBuilder.send prefixes that to the XML, and CommManager later
            // splits it back into IP and port.
            msg.setSourceIP(localIP());
            msg.setDestIP(remotePeer.Text);
            MessageBuilder mb = new MessageBuilder();
            mb.buildMessage(msg);
            mb.send();
        }

        string scriptTag()
        {
            // When Record is checked, requests carry the tag plus "Script", e.g. "<COPY
            // REQUEST>Script".
            return record.Checked ? "Script" : "";
        }

        /// <summary>Asks for the remote folder's "Subdirs" or "Files".</summary>
        void requestListing(string what)
        {
            ReportingMessage msg = new ReportingMessage();
            msg.setDestPath(remoteFolder.Text);
            msg.setMsg("<REQUEST>" + what);
            sendReport(msg);
        }

        void requestFileCompare(string tag, string command)
        {
            ReportingMessage msg = new ReportingMessage();
            msg.setSourcePath(localFolder.Text);
            msg.setDestPath(remoteFolder.Text);
            msg.setCommand(command);
            // The selected file names travel as a list split from the File names box.
            msg.setFiles(new ArrayList(split(fileNames)));
            msg.setMsg(tag + scriptTag());
            sendReport(msg);
        }

        void rollBackRemoteFolder(object sender, EventArgs e)
        {
            // The first argument selects the side to roll back: "remote" here, "local" in
            // rollBackLocalFolder.
            fileController.rollBack("remote", remoteFolder.Text, localIP(), remotePeer.Text);
        }

        void rollBackLocalFolder(object sender, EventArgs e)
        {
            fileController.rollBack("local", localFolder.Text, localIP(), remotePeer.Text);
        }

        void showSubdirs(object sender, string path, string ip, ArrayList info)
        {
            string text = "Subfolders of " + path + " on " + ip + "\n";
            // A null listing still shows the heading alone.
            if (info != null)
                foreach (string dir in info)
                    text += dir + "\n";
            show(text);
        }

        void showFiles(object sender, string path, string ip, ArrayList info, bool rollbackstatus, bool script)
        {
            string text = "Files of " + path + " on " + ip + "\n";
            foreach (File_Info file in info)
                text += file.getName() + "\t" + file.getDateTime() + "\t" + file.getSize() + "\n";
            text += "Rollback available: " + (rollbackstatus ? "yes" : "no") + "\n";
            show(text);
        }

        void confirmFileTask(object sender, string msg, string sourceip, string destip, string sourcepath, string destpath,
            ArrayList sourcefiles, string command, string type, bool script)
        {
            // If the user answers No, nothing runs and nothing is recorded.
            if (!confirmed(msg, type + " " + command))
                return;
            // The type "COPY" gives "Copy" and anything else gives "Match"; with the direction
            // this forms the task command, e.g. "LCopyR".
            string what = type == "COPY" ? "Copy" : "Match";
            ITask task;
            if (command == "L->R")
                task = new FTask(sourceip, destip, sourcepath, destpath, "L" + what + "R", split(fileNames));
            else
                task = new FTask(destip, sourceip, destpath, sourcepath, "R" + what + "L", split(fileNames));
            runOrRecord(task, script);
        }

        /// <summary>Shows the comparison report and asks whether the task is to go ahead.</summary>
        bool confirmed(string report, string title)
        {
            show(report);
            // The modal box blocks the calling thread until the user answers.
            return MessageBox.Show(report, title, MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        void runOrRecord(ITask task, bool script)
        {
            // Recorded tasks wait in recordedTasks until saveScript; otherwise ClonerScript
            // executes the task at once.
            if (script)
            {
                recordedTasks.Add(task);
                addScriptLog(task.getType() + " task " + task.getCommand() + " recorded");
            }
            else
                cloner.ExecuteTask(task);
        }

        // ---------------------------------------------------------------- registry
        RepRegKeyObject regRequest(string tag, string command)
        {
            RepRegKeyObject rep = new RepRegKeyObject();
            // Carries the key path, the remote peer, the L->R or R->L command and the names from
            // the Value names box.
            rep.setMsg(tag + scriptTag());
            rep.setSourcePath(keyName.Text);
            rep.setRemoteIP(remotePeer.Text);
            rep.setCommand(command);
            rep.setSelectedNames(new ArrayList(split(valueNames)));
            return rep;
        }

        /// <summary>
        /// Asks for the key's subkeys or values; this peer's own are returned at once, a remote
        /// peer's arrive through recvThread.
        /// </summary>
        void requestKey(string tag)
        {
            RepRegKeyObject rep = regRequest(tag, "");
            // Listing requests clear the selected names that regRequest filled in.
            rep.setSelectedNames(null);
            RegKeyObject key = tag == "<GETCHILDREN>"
                ? registryController.getChildren(keyName.Text, remotePeer.Text, ref rep)
                : registryController.getValue(keyName.Text, remotePeer.Text, ref rep);
            if (ValidityChecker.isLocalOperation(remotePeer.Text.Split(':')[0]))
                showKey(this, keyName.Text, remotePeer.Text, key, tag, false);
        }

        void requestRegCompare(string tag, string command)
        {
            RepRegKeyObject rep = regRequest(tag, command);
            // The key returned here is discarded.
            registryController.getValue(keyName.Text, remotePeer.Text, ref rep);
        }

        void showKey(object sender, string path, string ip, RegKeyObject k, string type, bool script)
        {
            string text = (type == "<GETCHILDREN>" ? "Subkeys of " : "Values of ") + path + " on " + ip + "\n";
            if (type == "<GETCHILDREN>")
                foreach (string child in k.Children)
                    text += child + "\n";
            else
                for (int i = 0; i < k.entryNames.Count; i++)
                    text += k.entryNames[i] + " = " + k.entryTypes[i] + ":" + k.entryValues[i] + "\n";
            show(text);
        }

        void confirmRegTask(object sender, string info, string path, string sourceip, string destip, RegKeyObject k,
            ArrayList names, string command, string type, bool script)
        {
            if (!confirmed(info, type + " " + command))
                return;
            // Each value becomes "name=type:value", e.g. "Color=1:red", in the form RTask is
            // given.
            string[] values = new string[k.entryNames.Count];
            for (int i = 0; i < values.Length; i++)
                values[i] = k.entryNames[i] + "=" + k.entryTypes[i] + ":" + k.entryValues[i];
            // Only "<COPYVALUES>" gives "Copy"; any other type gives "Match".
            string what = type == "<COPYVALUES>" ? "Copy" : "Match";
            ITask task;
            if (command == "L->R")
                task = new RTask(sourceip, destip, path, "", "L" + what + "R", values);
            else
                task = new RTask(destip, sourceip, path, "", "R" + what + "L", values);
            runOrRecord(task, script);
        }

        // ---------------------------------------------------------------- scripts
        void listScripts(object sender, EventArgs e)
        {
            scripts.Items.Clear();
            // The list is rebuilt from scratch each time, so scripts removed from the folder
            // disappear.
            foreach (string script in cloner.RetrieveScripts(scriptFolder.Text))
                scripts.Items.Add(script);
        }

        void loadScript(object sender, EventArgs e)
        {
            // Nothing happens until a script is selected.
            if (scripts.SelectedItem == null)
                return;
            loadedTasks = cloner.LoadScript((string)scripts.SelectedItem);
            string text = "Tasks of " + scripts.SelectedItem + "\n";
            foreach (ITask task in loadedTasks)
                if (task is FTask)
                {
                    FTask f = (FTask)task;
                    text += "File " + f.getCommand() + " " + f.getLIP() + " " + f.getSDir() + " -> " + f.getRIP() + " "
                        + f.getDDir() + " : " + String.Join(", ", f.getFile()) + "\n";
                }
                else
                {
                    RTask r = (RTask)task;
                    text += "Reg " + r.getCommand() + " " + r.getLIP() + " -> " + r.getRIP() + " " + r.getSKey() + " "
                        + r.getRegFile() + " : " + String.Join(", ", r.getValues()) + "\n";
                }
            show(text);
        }

        void runScript(object sender, EventArgs e)
        {
            // The current list is captured, so loading another script while this one runs does not
            // change the tasks being run. They execute one after another on a background thread.
            ArrayList tasks = loadedTasks;
            startThread(delegate
            {
                foreach (ITask task in tasks)
                    cloner.ExecuteTask(task);
            });
        }

        void saveScript(object sender, EventArgs e)
        {
            // Recorded tasks are cleared only when SaveScript reports success, so a failed save
            // keeps them for another try.
            if (cloner.SaveScript(Path.Combine(scriptFolder.Text, scriptName.Text), recordedTasks))
                recordedTasks = new ArrayList();
        }
    }
}
