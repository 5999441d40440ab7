/*
 * Holds a parsed script step, a logger that mirrors each message to a pane on the form and to one
 * of three log files, and the receive loop that takes registry and reporting messages off a queue
 * and acts on them. receiveMsg dequeues each object and routes it by its object type string to
 * InterpretRegMessage or InterpretFileMessage. Those methods either answer a peer's request by
 * building and sending a reply message, or compare local and remote data and pass the result to
 * the UI thread through events raised with Form.Invoke. The logger keeps its form and writers in
 * static fields, so log(Form1) must run before any parameterless log instance writes, and
 * CloseLogfile must come last.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using ReportingMessageRef;
using MessageBuilderRef;
using MessageExtractorRef;
using ReportingRecvQueue;
using System.Windows.Forms;
using RegistryInterface;
namespace P2PCS
{
      /// <summary>
      /// This class contains information about a script item and is used during the 
      /// compilation phase to temporarily save information about the script. It also
      ///represents a step in a script and is parsed from the script
      /// </summary>
      public class scriptitem
      {
          /// <summary>
          /// Each field holds one parsed value of a script step; every one stays null until its
          /// setter is called.
          /// </summary>
          private string number, Type, Command, LocalIP, RemoteIP, Skey, RegFile, SDir, DDir;
          /// <summary>
          /// setFiles and setValues store the caller's ArrayList itself, so later changes the
          /// caller makes to that list show through getFiles and getValues.
          /// </summary>
          private ArrayList Files, Values;
          public void setnumber(string n) { number = n; }
          public string getnumber() { return number; }
          public void settype(string n) { Type = n; }
          public string gettype() { return Type; }
          public void setCommand(string n) { Command = n; }
          public string getCommand() { return Command; }
          public void setLocalIP(string n) { LocalIP = n; }
          public string getLocalIP() { return LocalIP; }
          public void setRemoteIP(string n) { RemoteIP = n; }
          public string getRemoteIP() { return RemoteIP; }
          public void setSkey(string n) { Skey = n; }
          public string getSkey() { return Skey; }
          public void setRegFile(string n) { RegFile = n; }
          public string getRegFile() { return RegFile; }
          public void setSDir(string n) { SDir = n; }
          public string getSDir() { return SDir; }
          public void setDDir(string n) { DDir = n; }
          public string getDDir() { return DDir; }
          public void setFiles(ArrayList n) { Files = n; }
          public ArrayList getFiles() { return Files; }
          public void setValues(ArrayList n) { Values = n; }
          public ArrayList getValues() { return Values; }

      }

      /// <summary>
      /// Writes each message to a form pane and to a log file. The form and writers are static and
      /// shared by every instance, so new log() elsewhere only works after an instance has been
      /// built with log(Form1).
      /// </summary>
      public class log
      {
          /// <summary>
          /// Static so that instances created with the parameterless constructor reach the same
          /// form as the one given to log(Form1).
          /// </summary>
          private static Form1 _form = null;
          public log() { }
          public log(Form1 form1)
          {
              // The form is stored before the files are opened; both are needed before any log
              // method can write.
              _form = form1;
              // Each call to this constructor opens the three writers again and replaces the ones
              // held in the static fields.
              OpenLogfile();
          }
          /// <summary>
          /// sw1 writes FT.log, sw2 writes Reg.log and sw3 writes Scp.log; all three stay null
          /// until OpenLogfile runs.
          /// </summary>
          static StreamWriter sw1, sw2, sw3;
          /// <summary>
          /// Null messages are dropped; any other message goes to the form's script log and to
          /// Scp.log through sw3.
          /// </summary>
          public void logScript(string msg)
          {
              if (msg != null)
              {
                  _form.addScriptLog(msg);
                  WriteLog(sw3, msg);
              }
          }
          /// <summary>
          /// Same pattern as logScript, using the form's registry log and Reg.log through sw2.
          /// </summary>
          public void logRegistry(string msg)
          {
              if (msg != null)
              {
                  _form.addRegistryLog(msg);
                  WriteLog(sw2, msg);
              }
          }

          /// <summary>
          /// Same pattern as logScript, using the form's file transfer log and FT.log through sw1.
          /// </summary>
          public void logFileTransfer(string msg)
          {
              if (msg != null)
              {
                  _form.addFileTransferLog(msg);
                  WriteLog(sw1, msg);
              }
          }

          /// <summary>
          /// The paths are relative to the working directory, and append mode keeps earlier
          /// entries. The log folder must already exist, or the StreamWriter constructor throws
          /// DirectoryNotFoundException.
          /// </summary>
          public void OpenLogfile()
          {
              sw1 = new StreamWriter(".\\log\\FT.log", true, Encoding.ASCII);
              sw2 = new StreamWriter(".\\log\\Reg.log", true, Encoding.ASCII);
              sw3 = new StreamWriter(".\\log\\Scp.log", true, Encoding.ASCII);

          }

          /// <summary>
          /// Each writer is flushed and then closed. Called before OpenLogfile, the writers are
          /// null and this throws NullReferenceException.
          /// </summary>
          public void CloseLogfile()
          {
              sw1.Flush();
              sw2.Flush();
              sw3.Flush();
              sw1.Close();
              sw2.Close();
              sw3.Close();
          }
          /// <summary>
          /// Prefixes the message with the current short date and short time in the culture's
          /// format, for example "&lt;date&gt; &lt;time&gt; : done" for msg "done". AutoFlush is
          /// off, so lines reach disk when the buffer fills or at CloseLogfile.
          /// </summary>
          public void WriteLog(StreamWriter sw, string msg)
          {
              string tm = System.DateTime.Now.Date.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString() + " : " + msg;
              sw.WriteLine(tm);

          }
      }
      /// <summary>
      /// This class is concerned with receiving messages serially from the blocking queue asynchronously
      /// and once a message is received it calls a helper method
      /// </summary>
      public class recvThread
      {
          /// <summary>
          /// receiveMsg takes every incoming registry and reporting object from this queue.
          /// </summary>
          private BlockingQueue recvQ;
          Form1 _form;
          /// <summary>
          /// Reads local registry values when a registry comparison needs the local side.
          /// </summary>
          RegistryController registry;
          public recvThread(Form1 form, BlockingQueue RecvQ, RegistryController rc)
          {
              this.recvQ = RecvQ;
              this._form = form;
              registry = rc;
          }
          /// <summary>
          /// Each event below is raised by its matching private helper. A handler must be attached
          /// before receiveMsg runs, because the helpers call the event without checking it.
          /// </summary>
          internal delegate void DisplayEvent(object sender, string path, string ip, ArrayList info, bool rollbackstatus, bool script);
          internal event DisplayEvent OnDisplayEvent;

          internal delegate void RemoteDirMgrEvent(object sender, string path, string ip, ArrayList info);
          internal event RemoteDirMgrEvent OnRemoteDirMgrEvent;

          internal delegate void CompareFileEvent(object sender, string msg, string sourceip, string destip, string sourcepath, string destpath, ArrayList sourcefiles,
              string command, string type, bool script);
          internal event CompareFileEvent OnCompareFileEvent;

          internal delegate void RegTreeEvent(object sender, string path, string ip, RegKeyObject k, String type, bool _script);
          internal event RegTreeEvent OnRegTreeEvent;

          internal delegate void RegCompareEvent(object sender, string info, string path, string sourceip, string destip, RegKeyObject k, ArrayList names, String command, String type, bool _script);
          internal event RegCompareEvent OnRegCompareEvent;

          /// <summary>
          /// Off the UI thread, Form.Invoke runs the handler on the form's thread and blocks until
          /// it returns; on the UI thread the handler is called directly.
          /// </summary>
          private void ComparisonInfoFile(string msg, string sourceip, string destip, string sourcepath, string destpath, ArrayList sourcefiles, string command, string type, bool script)
          {
              if (_form.InvokeRequired)
              {
                  _form.Invoke(OnCompareFileEvent, this, msg, sourceip, destip, sourcepath, destpath, sourcefiles, command, type, script);
              }
              else
                  OnCompareFileEvent(this, msg, sourceip, destip, sourcepath, destpath, sourcefiles, command, type, script);
          }
          /// <summary>
          /// Passes a remote directory listing, its rollback status and the script flag to the UI,
          /// marshalled the same way as ComparisonInfoFile.
          /// </summary>
          private void DisplayInUI(string path, string ip, ArrayList files, bool rollbackstatus, bool script)
          {
              if (_form.InvokeRequired)
              {
                  _form.Invoke(OnDisplayEvent, this, path, ip, files, rollbackstatus, script);
              }
              else
                  OnDisplayEvent(this, path, ip, files, rollbackstatus, script);
          }
          /// <summary>
          /// Passes the subdirectories a peer returned for a path to the remote directory handler
          /// on the form's thread.
          /// </summary>
          private void DisplayInRemoteDirMgr(string path, string ip, ArrayList subdirs)
          {
              if (_form.InvokeRequired)
              {
                  _form.Invoke(OnRemoteDirMgrEvent, this, path, ip, subdirs);
              }
              else
                  OnRemoteDirMgrEvent(this, path, ip, subdirs);
          }
          /// <summary>
          /// Passes a registry key object and the request kind ("&lt;GETCHILDREN&gt;" or
          /// "&lt;GETVALUES&gt;") to the registry tree handler.
          /// </summary>
          private void DisplayInRegTree(string path, string ip, RegKeyObject k, String type, bool _script)
          {
              if (_form.InvokeRequired)
              {
                  _form.Invoke(OnRegTreeEvent, this, path, ip, k, type, _script);
              }
              else
                  OnRegTreeEvent(this, path, ip, k, type, _script);
          }
          /// <summary>
          /// Passes a registry comparison result, the key shown as source and the selected value
          /// names to the comparison handler.
          /// </summary>
          private void ComparisonInfoReg(string info, string path, string sourceip, string destip, RegKeyObject k, ArrayList names, String command, String type, bool _script)
          {
              if (_form.InvokeRequired)
              {
                  _form.Invoke(OnRegCompareEvent, this, info, path, sourceip, destip, k, names, command, type, _script);
              }
              else
                  OnRegCompareEvent(this, info, path, sourceip, destip, k, names, command,type,_script);
          }
          /// <summary>
          /// Routes on substrings of the message code, and the first match wins:
          /// "&lt;GETCHILDREN&gt;", then "&lt;GETVALUES&gt;", then "&lt;GETCOPY&gt;" or
          /// "&lt;GETMATCH&gt;". "Script" anywhere in the code marks the request as script-driven.
          /// A null code is ignored.
          /// </summary>
          public void InterpretRegMessage(RepRegKeyObject msg)
          {
              string tempmsgcode = msg.getMsg();
              if (tempmsgcode == null)
                  return;
              if (tempmsgcode.IndexOf("<GETCHILDREN>") != -1)
              {
                  bool _script = false;
                  if (tempmsgcode.IndexOf("Script") != -1) _script = true;
                  RegKeyObject tempRegKeyObj = msg.getkeyObj();
                  ArrayList children = tempRegKeyObj.Children;
                  DisplayInRegTree(msg.getSourcePath(), msg.getRemoteIP(), tempRegKeyObj, "<GETCHILDREN>", _script);
              }
              else if (tempmsgcode.IndexOf("<GETVALUES>") != -1)
              {
                  bool _script = false;
                  if (tempmsgcode.IndexOf("Script") != -1) _script = true;
                  DisplayInRegTree(msg.getSourcePath(), msg.getRemoteIP(), msg.getkeyObj(), "<GETVALUES>", _script);
              }
              else if ((tempmsgcode.IndexOf("<GETCOPY>") != -1) || (tempmsgcode.IndexOf("<GETMATCH>") != -1))//comparison message
              {
                  // A fresh object is passed by ref to registry.getValue. On the L->R path it
                  // first carries the selected names.
                  RepRegKeyObject tempGetValueForKeyObj = new RepRegKeyObject();
                  RegKeyObject source, dest, temp;
                  // For "L->R" the local key is the source: it is read and trimmed to the selected
                  // names, and the key in the message is the destination. Otherwise the key in the
                  // message is trimmed to the selected names and the full local key is the other
                  // side.
                  if (msg.getCommand() == "L->R")
                  {
                      tempGetValueForKeyObj.setSelectedNames(msg.getSelectedNames());
                      source = registry.getValue(msg.getSourcePath(), getLocalIP(),ref tempGetValueForKeyObj);
                      temp = getSelectedValuesLocal(msg.getSelectedNames(), source);
                      // Only the four value fields are replaced, so the rest of the source object,
                      // as returned by getValue, is kept.
                      source.entryNames = temp.entryNames; source.entryTypes = temp.entryTypes; source.entryValues = temp.entryValues; source.valueCount = temp.valueCount;
                      dest = msg.getkeyObj();
                  }
                  else
                  {
                      source = registry.getValue(msg.getSourcePath(), getLocalIP(), ref tempGetValueForKeyObj);
                      dest = msg.getkeyObj();
                      temp = getSelectedValuesLocal(msg.getSelectedNames(), dest);
                      dest.entryNames = temp.entryNames; dest.entryTypes = temp.entryTypes; dest.entryValues = temp.entryValues; dest.valueCount = temp.valueCount;
                  }
                  bool _script = false;
                  if (tempmsgcode.IndexOf("Script") != -1)
                      _script = true;
                  string comparestat;
                  if (msg.getCommand().IndexOf("L->R") != -1)
                      if (tempmsgcode.IndexOf("<GETCOPY>") != -1)
                      {
                          // Under L->R the local key goes first to compare, and the local IP is
                          // reported as the source.
                          comparestat = new compare().getComparisonInfoReg(source, dest, "COPYVALUES");
                          ComparisonInfoReg(comparestat, msg.getSourcePath(), getLocalIP(), msg.getRemoteIP(), source, msg.getSelectedNames(), msg.getCommand(), "<COPYVALUES>", _script);
                      }
                      else
                      {
                          comparestat = new compare().getComparisonInfoReg(source, dest, "MATCHKEY");
                          ComparisonInfoReg(comparestat, msg.getSourcePath(), getLocalIP(), msg.getRemoteIP(), source, msg.getSelectedNames(), msg.getCommand(), "<MATCHKEY>", _script);
                      }
                  else
                  {
                      // For any other command the remote key goes first and the IPs are reversed.
                      // The remote key is then the one reported as source.
                      if (tempmsgcode.IndexOf("<GETCOPY>") != -1)
                      {
                          comparestat = new compare().getComparisonInfoReg(dest, source, "COPYVALUES");
                          ComparisonInfoReg(comparestat, msg.getSourcePath(), msg.getRemoteIP(), getLocalIP(), dest, msg.getSelectedNames(), msg.getCommand(), "<COPYVALUES>", _script);
                      }
                      else
                      {
                          comparestat = new compare().getComparisonInfoReg(dest, source, "MATCHKEY");
                          ComparisonInfoReg(comparestat, msg.getSourcePath(), msg.getRemoteIP(), getLocalIP(), msg.getkeyObj(), msg.getSelectedNames(), msg.getCommand(), "<MATCHKEY>", _script);
                      }
                  }
              }
          }

          /// <summary>
          /// For each selected name in order, scans every entry and copies the name, type and value
          /// at the matching index. Output follows the selected order, and names with no match are
          /// skipped. Example: selected ["b","a"] against entries ["a","b","c"] yields ["b","a"]
          /// with valueCount 2.
          /// </summary>
          private RegKeyObject getSelectedValuesLocal(ArrayList selected, RegKeyObject ro)
          {
              RegKeyObject temp = new RegKeyObject();
              for (int i = 0; i < selected.Count; i++)
              {
                  for (int j = 0; j < ro.entryNames.Count; j++)
                  {
                      if ((string)selected[i] == (string)ro.entryNames[j])
                      {
                          temp.entryNames.Add(ro.entryNames[j]);
                          temp.entryTypes.Add(ro.entryTypes[j]);
                          temp.entryValues.Add(ro.entryValues[j]);
                      }
                  }
              }
              // valueCount is recomputed from the copied names, so it always matches the filtered
              // lists.
              temp.valueCount = temp.entryNames.Count;
              return temp;
          }
          /// <summary>
          /// Builds a new Reporting each call and asks it for the local IP, using the port number
          /// configured on the form.
          /// </summary>
          public string getLocalIP()
          {
              Reporting r = new Reporting();
              return r.getLocalIP(_form.getPortNumber());

          }
        

          /// <summary>
          /// Error and log messages are first logged, or shown in a dialog, by sender. The code
          /// then passes, independently, through the request and reply chain below, which only acts
          /// if it contains one of the markers. A null code is ignored.
          /// </summary>
          public void InterpretFileMessage(ReportingMessage msg)
          {
              string tempmsgcode = msg.getMsg();
              if (tempmsgcode == null)
                  return;
              if ((msg.getMsgType() == (int)MessageType.eERROR) || (msg.getMsgType() == (int)MessageType.eLOG))
              {
                  // These parameterless log instances rely on the static form and writers set up
                  // through log(Form1).
                  if (msg.getMsgFrom() == (int)UISENDERS.FileTransfer)
                      new log().logFileTransfer(tempmsgcode);
                  else if (msg.getMsgFrom() == (int)UISENDERS.Registry)
                      new log().logRegistry(tempmsgcode);
                  else if (msg.getMsgFrom() == (int)UISENDERS.Script)
                      new log().logScript(tempmsgcode);
                  else if (msg.getMsgFrom() == (int)UISENDERS.Communication)
                  {
                      // Only these four exact texts raise a dialog; any other communication
                      // message is dropped silently.
                      if (msg.getMsg() == "Remote Activation Failure!")
                          MessageBox.Show("Remote Activation Failure! \n Please make sure remote machine ip and port run up P2PCS!", "Error from Communication", MessageBoxButtons.OK);
                      else if (msg.getMsg() == "Setting up Connection Failed!")
                          MessageBox.Show("Setting up Connection Failed!", "Error from Communication", MessageBoxButtons.OK);
                      else if (msg.getMsg() == "Network failure!")
                          MessageBox.Show("Network failure! \n Network Connection Lost!", "Error from Communication", MessageBoxButtons.OK);
                      else if (msg.getMsg() == "Invalid IP!")
                          MessageBox.Show("Invalid IP! \n IP format is wrong!", "Error from Communication", MessageBoxButtons.OK);
                  }
              }

              // A peer asked for the subdirectories of its destination path. The reply carries our
              // local list, the same path as its source path and swapped IPs, marked
              // "<GET>Subdirs".
              if (tempmsgcode.IndexOf("<REQUEST>Subdirs") != -1)
              {
                  string path = msg.getDestPath();
                  fileReporting filerep = new fileReporting();
                  ArrayList subdirs = filerep.getSubDirLocal(path);
                  ReportingMessage reportmsg = new ReportingMessage();
                  reportmsg.setSubDirectories(subdirs);
                  reportmsg.setSourcePath(path);
                  reportmsg.setSourceIP(getLocalIP());
                  reportmsg.setDestIP(msg.getSourceIP());
                  reportmsg.setMsg("<GET>Subdirs");

                  MessageBuilder messagebuilder = new MessageBuilder();
                  messagebuilder.buildMessage(reportmsg);
                  messagebuilder.send();

              }
              else if (tempmsgcode.IndexOf("<REQUEST>Files") != -1)
              {
                  string desiredpath = msg.getDestPath();
                  fileReporting filerep = new fileReporting();
                  ArrayList returnedFiles = filerep.getFilesLocal(desiredpath);
                  ReportingMessage reportmsg = new ReportingMessage();
                  reportmsg.setDirectoryInfo(returnedFiles);
                  reportmsg.setSourcePath(desiredpath);
                  // Rollback status is looked up for the requesting peer's IP along with the path.
                  reportmsg.setRollBackStatus(filerep.RollBackDirPresent(desiredpath, msg.getSourceIP()));
                  reportmsg.setSystemTime(filerep.getLocalSystemTime());
                  reportmsg.setSourceIP(getLocalIP());
                  reportmsg.setDestIP(msg.getSourceIP());
                  // The Script marker is carried into the reply, so the requester's display step
                  // knows the request came from a script.
                  if (tempmsgcode.IndexOf("Script") != -1)
                      reportmsg.setMsg("<GET>Files Script");
                  else
                      reportmsg.setMsg("<GET>Files");

                  MessageBuilder messagebuilder = new MessageBuilder();
                  messagebuilder.buildMessage(reportmsg);
                  messagebuilder.send();
              }
              else if (tempmsgcode.IndexOf("<GET>Subdirs") != -1)
              {
                  // This is the reply to our own subdirectory request, and it goes straight to the
                  // remote directory manager.
                  string path = msg.getSourcePath();
                  ArrayList subdirs = msg.getSubDirectories();
                  DisplayInRemoteDirMgr(path, msg.getSourceIP(), subdirs);
              }
              else if (tempmsgcode.IndexOf("<GET>Files") != -1)
              {
                  string path = msg.getSourcePath();
                  ArrayList files = msg.getDirectoryInfo();
                  // The Script marker in the reply becomes the script flag passed to the display
                  // event.
                  if (tempmsgcode.IndexOf("Script") != -1)
                      DisplayInUI(path, msg.getSourceIP(), files, msg.getRollBackStatus(), true);
                  else
                      DisplayInUI(path, msg.getSourceIP(), files, msg.getRollBackStatus(), false);
              }

              ///comparison section///////
              else if ((tempmsgcode.IndexOf("<COPY REQUEST>") != -1) || (tempmsgcode.IndexOf("<MATCH REQUEST>") != -1))//comparison message
              {
                  // A peer asked for our full file list so it can compare. The reply's destination
                  // path is set to the requester's source path, so it gets its own path back. Its
                  // command and file selection are echoed unchanged.
                  string desiredpath = msg.getDestPath();
                  fileReporting filerep = new fileReporting();
                  ArrayList returnedFiles = filerep.getFilesLocal(desiredpath);
                  ReportingMessage reportmsg = new ReportingMessage();
                  reportmsg.setDirectoryInfo(returnedFiles);
                  reportmsg.setDestPath(msg.getSourcePath());
                  reportmsg.setSourcePath(desiredpath);
                  reportmsg.setSystemTime(filerep.getLocalSystemTime());
                  reportmsg.setSourceIP(getLocalIP());
                  reportmsg.setDestIP(msg.getSourceIP());
                  reportmsg.setCommand(msg.getCommand());
                  reportmsg.setFiles(msg.getFiles());
                  bool _script=false;
                  if(msg.getMsg().IndexOf("Script")!=-1)
                      _script=true;
                  // COPY REQUEST maps to "<COPY GET>" and anything else to "<MATCH GET>", with
                  // "Script" appended when the request carried it.
                  if (msg.getMsg().IndexOf("<COPY REQUEST>") != -1)
                      if (_script)
                          reportmsg.setMsg("<COPY GET>Script");
                      else
                          reportmsg.setMsg("<COPY GET>");
                  else if (_script)
                      reportmsg.setMsg("<MATCH GET>Script");

                  else
                  reportmsg.setMsg("<MATCH GET>");

                  MessageBuilder messagebuilder = new MessageBuilder();
                  messagebuilder.buildMessage(reportmsg);
                  messagebuilder.send();
              }
              else if ((tempmsgcode.IndexOf("<COPY GET>") != -1) || (tempmsgcode.IndexOf("<MATCH GET>") != -1))//comparison message
              {
                  // This is the reply to our own copy or match request. The selection is always
                  // applied to the source side: for L->R the local files are narrowed and the
                  // remote list is taken whole, otherwise the reverse.
                  fileReporting filerep = new fileReporting();
                  ArrayList getRemoteFiles;
                  if (msg.getCommand() == "L->R")
                      getRemoteFiles = msg.getDirectoryInfo();
                  else
                      getRemoteFiles = filerep.getSelectedFilesRemote(msg.getDirectoryInfo(), msg.getFiles());
                  // Each file list is paired with the system time of the machine that produced it,
                  // when both are passed to compare.
                  DateTime remotesystemtime = msg.getSystemTime();
                  ArrayList getLocalFiles;
                  
                  if (msg.getCommand() == "L->R")
                    getLocalFiles = filerep.getSelectedFilesLocal(msg.getDestPath(), msg.getFiles());
                  else
                      getLocalFiles = filerep.getFilesLocal(msg.getDestPath());
                  DateTime localsystemtime = filerep.getLocalSystemTime();
                  compare c = new compare();
                  string comparestat = "";

                  // The first list and time given to compare are always the source side: local for
                  // L->R and remote otherwise.
                  if (msg.getMsg().IndexOf("<COPY GET>") != -1)
                      if (msg.getCommand() == "L->R")
                          comparestat = c.getComparisonInfoFile(getLocalFiles, getRemoteFiles, localsystemtime, remotesystemtime, "COPY");
                      else
                          comparestat = c.getComparisonInfoFile(getRemoteFiles, getLocalFiles, remotesystemtime, localsystemtime, "COPY");
                  else
                      if (msg.getCommand() == "L->R")
                          comparestat = c.getComparisonInfoFile(getLocalFiles, getRemoteFiles, localsystemtime, remotesystemtime, "MATCH");
                      else
                          comparestat = c.getComparisonInfoFile(getRemoteFiles, getLocalFiles, remotesystemtime, localsystemtime, "MATCH");
                  bool _script = false;
                  if (msg.getMsg().IndexOf("Script") != -1)
                      _script = true;
                  // The reply was addressed to us, so its destination IP and path are local and
                  // its source is the remote peer. Under L->R they are reordered so local comes
                  // first, with the narrowed local files. Otherwise the remote side comes first,
                  // with the narrowed remote files.
                  if (msg.getCommand() == "L->R")
                      if (msg.getMsg().IndexOf("<COPY GET>") != -1)
                          ComparisonInfoFile(comparestat, msg.getDestIP(), msg.getSourceIP(), msg.getDestPath(), msg.getSourcePath(), getLocalFiles, msg.getCommand(), "COPY", _script);
                      else
                          ComparisonInfoFile(comparestat, msg.getDestIP(), msg.getSourceIP(), msg.getDestPath(), msg.getSourcePath(), getLocalFiles, msg.getCommand(), "MATCH", _script);
                  else
                      if (msg.getMsg().IndexOf("<COPY GET>") != -1)
                          ComparisonInfoFile(comparestat, msg.getSourceIP(), msg.getDestIP(), msg.getSourcePath(), msg.getDestPath(), getRemoteFiles, msg.getCommand(), "COPY", _script);
                      else
                          ComparisonInfoFile(comparestat, msg.getSourceIP(), msg.getDestIP(), msg.getSourcePath(), msg.getDestPath(), getRemoteFiles, msg.getCommand(), "MATCH", _script);
              }
              //end comparison
          }
          /// <summary>
          /// Loops forever and is meant to run on its own thread. Objects of any other type are
          /// ignored. An exception from a handler is printed to the console and the loop continues,
          /// but one thrown by deQ is outside the try and ends the loop.
          /// </summary>
          public void receiveMsg()
          {

              while (true)
              {
                  IObject o = recvQ.deQ();
                  try
                  {
                      if (o.getObjectType() == "REGISTRY")
                          InterpretRegMessage((RepRegKeyObject)o);
                      else if (o.getObjectType() == "REPORTING")
                          InterpretFileMessage((ReportingMessage)o);
                  }
                  catch (Exception e) { Console.WriteLine("\n {0}", e.Message); }
              }
          }
      }           //class recvThread
}
