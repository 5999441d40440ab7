/*
 * Runs both ends of a lock-step file copy, match and rollback protocol. Public calls take an
 * operation number from rand(), record it in Hlocal and enqueue FileMessages on the static
 * FileRecvQ. One thread per controller drains that queue in removeFromQ and routes each message by
 * status, object type, type and send flag. Chunks are read with FileSend and sent through
 * MessageBuilder. Received chunks land in a temp directory tracked in Hremote and are copied over
 * the destination once every file has arrived. Outcomes come back as ackpass/ackfail messages from
 * sendAck and reach the user through LogMessage.
 */
using System;
using System.Collections;
using System.Threading;
using System.IO;
using System.Net.Sockets;

using BlockQueue;

using ReportingMessageRef;
using FileMessageRef;
using ReportingRecvQueue;
using FTPREGCOM;
using MessageBuilderRef;


namespace FileTransfer
{
	/// <summary>
	/// Summary description for FileController.cs
	/// </summary>

	public class FileController
	{
		//the RollBack object to deal with the rollback operation
		RollBack rback;
		
		//the file recieving Q
		private static BlockQueue.BlockingQueue FileRecvQ;

		/* for the lock step protocol,both the controllers of sending
		 * and recieving need to mantain a table which stores the operation
		 * in progress,on the sender side this table will store requested operations status
		 * on the recieving side it stores the current operation status,the table is necessary
		 * as it must support more than one operation at a time on each machine
		 * 
		 * Local hastable stores the operations that were initiated on local machine
		 */
		Hashtable Hlocal;

			
		//Remote hastable stores the operations that are initiated on remote machine
		Hashtable Hremote;


		//the file recieving thread
		private Thread filerecv = null;

		//the total operation count
		int opcount = 0;


		/// <summary>
		/// Maps each registered OpTimer to the operation number it watches. EnableTimer adds pairs
		/// and RemoveTimer and DeleteTimer take them out; nothing stops one operation number being
		/// stored under several timers.
		/// </summary>
		Hashtable Timeout;

		//the queue to deal with reporting messages
		private ReportingRecvQueue.BlockingQueue ReportingRecvQ;

		/// <summary>
		/// Receives the FileSent and FileReceived calls when a regfiletransfer completes. It stays
		/// null under the default constructor, so registry transfers need the two-argument one.
		/// </summary>
		private FtpRegCom _ftpregcommunication;
		

		//default constructor
		public FileController()
		{
			
			//create a rollback object
			rback = new RollBack();
		
			//create file recieve Q 
			FileRecvQ = new BlockQueue.BlockingQueue();

			//create both hash tables
			Hlocal =  new Hashtable();
			Hremote = new Hashtable();

			Timeout = new Hashtable();

			//start the file recieving thread
			filerecv = new Thread(new ThreadStart(removeFromQ));
		
			// The receive thread starts before the constructor returns. ReportingRecvQ and
			// _ftpregcommunication are left null here, and LogMessage needs ReportingRecvQ.
			filerecv.Start();
			
		}
	
		//constructor that takes in the reporting q
		public FileController(ReportingRecvQueue.BlockingQueue RQueue,FtpRegCom ftpregcom)
		{
			// FileRecvQ is static, so creating the queue below replaces the one that pushInQ and
			// every existing controller's removeFromQ loop use, since they read the field afresh
			// on each pass.
			_ftpregcommunication = ftpregcom;

			//create a rollback object
			rback = new RollBack();
		
			//create file recieve Q 
			FileRecvQ = new BlockQueue.BlockingQueue();

			ReportingRecvQ = RQueue;

			//create both hash tables
			Hlocal =  new Hashtable();
			Hremote = new Hashtable();

			Timeout = new Hashtable();

			//start the file recieving thread
			filerecv = new Thread(new ThreadStart(removeFromQ));
		
			// removeFromQ loops forever on this thread; only shutDown stops it, through
			// Thread.Abort.
			filerecv.Start();
			
		}

		~FileController()
		{


		}
		
		/* This method sends the supplied string to log q 
		 * so that it can be written to l log a file log msg is used for
		 * things which effect the user
		 */
		
		public void LogMessage(string s)
		{
			//create a reporting message
			ReportingMessage log = new ReportingMessage();

			//set its sender and type; recvThread logs both types alike
			log.setMsgFrom((int)UISENDERS.FileTransfer);
			// Every message, informational or not, goes out as eERROR from the FileTransfer
			// sender.
			log.setMsgType((int)MessageType.eERROR);
			//put the text into the message
			log.setMsg(s);
				
			//call enQ()
			ReportingRecvQ.enQ(log);
		}


		//methods to hadle operation time outs

		public void EnableTimer(OpTimer t,int no)
		{
			//add the timer and opno to the hastable
			Timeout.Add(t,no);
		}

		/// <summary>
		/// Checks the operation a timer watches. If its number is still in Hlocal, no ack, failure
		/// report or completion has removed it, so it is reported as timed out and dropped from
		/// Hlocal. The timer pair is removed either way, and a timer not in Timeout is ignored.
		/// </summary>
		public void RemoveTimer(OpTimer t)
		{
			
			if(Timeout.ContainsKey(t) == true)
			{
				//check wether the oternal entry still exists
				//if yes delete it
				int opno = (int)Timeout[t];
				if(Hlocal.ContainsKey(opno) == true)
				{
					//fetch the operation info
					L_OperationInfo temp = (L_OperationInfo)Hlocal[opno];
					
					//generate error message
					string s = " Timed out : " + temp.getOperationType() +  "operation on " + temp.getDestDir() + " failed ";  
					
					//log this message to let the user know
					LogMessage(s);
					
					// now delete the entry
					Hlocal.Remove(opno);
					
				}
				//delete it
				Timeout.Remove(t);
			}
		}
		
		/// <summary>
		/// Removes one timer registered for opno, found by a linear scan of Timeout. If several
		/// timers share opno, only the last one the enumerator yields is removed. Afterwards a
		/// RemoveTimer call for that timer finds no entry and logs nothing.
		/// </summary>
		public void DeleteTimer(int opno)
		{
			if(Timeout.ContainsValue(opno) == true)
			{
				
				// The matching key is only recorded during enumeration and removed afterwards,
				// because changing a Hashtable while enumerating it invalidates the enumerator.
				IDictionaryEnumerator tenum = Timeout.GetEnumerator();
				OpTimer t = null;
				while(tenum.MoveNext())
				{
					if((int)tenum.Value == opno)
						t = (OpTimer)tenum.Key;
					
				}
				
				if(t != null)
				//delete the timer
					Timeout.Remove(t);	
			}
		}

		/// <summary>
		/// Returns an operation number that is not currently a key in Hlocal, formed as opcount
		/// plus a random offset op in 0..1999. opcount grows by one on each attempt. Example:
		/// opcount 0 and op 500 give opcount 1 and result 501. Once opcount + op would exceed
		/// 32000, opcount restarts at op + 1 and that value is tried on its own.
		/// </summary>
		public int rand()
		{
			// Uniqueness comes from opcount and the Hlocal check, not from op, which is drawn
			// afresh on every call.
			Random r = new Random();
			int randomnumber;

			//obtain a random number
			int op = r.Next(2000);
				
			//OK
			while(true)
			{
				// Incremented before every test, so a taken candidate is skipped by moving to the
				// next opcount with the same op.
				opcount++;

				//check for max limit	
				if(opcount + op > 32000)
				{
					//resed the opcount
					opcount = op+1;

					//check wether such an entry is present in the local hashtable
					if(Hlocal.ContainsKey(opcount) == false)
					{ 
						//return this
						randomnumber= opcount;
						// After a reset the candidate is op + 1 alone; for example op 300 gives
						// 301. If 301 is taken, the loop goes on with opcount 302 and tests 602.
						break;
					}
				}

				//check wether such an entry is present in the local hashtable
				else if(Hlocal.ContainsKey(opcount + op) == false)
				{ 
					//return this
					randomnumber = opcount+op;
					break;
				}
			} 	

			return randomnumber;
		}


		//resolves the patterns
		private string[] resolvePatterns(string sourcedir,string[] wildcards)
		{
			// Returns the bare file names in sourcedir matched by wildcards, or an empty array as
			// an all-or-nothing failure. count adds one per plain name and the number of matches
			// per wildcard, so a plain name that matches nothing leaves count above alist.Count.
			// Example: {"a.txt","*.log"} with a.txt and two logs present gives count 3 and alist
			// 3, so three names come back; without a.txt it is count 3 against 2, and the result
			// is empty.
			int count =0;
			// sourcedir must be non-empty, because its last character is read. A trailing
			// backslash is added so callers may pass the directory with or without one.
			if(sourcedir[sourcedir.Length - 1] != '\\')
				sourcedir = sourcedir + "\\";
				
				
			ArrayList alist = new ArrayList();
			foreach(string w in wildcards)
			{
				//no pattern just name the file
				if(w.IndexOf('*') == -1 && w.IndexOf('?') == -1)
				{
					// A plain name is still looked up through GetFiles, which confirms that the
					// file exists in sourcedir.
					string[] files = Directory.GetFiles(sourcedir,w);
					count++;
					foreach(string f in files)
					{
						// Only the file name part is kept; the directory travels separately as
						// sourcedir in each FileMessage.
						alist.Add(Path.GetFileName(f));		
					}
				}
				else
				{
					string[] files = Directory.GetFiles(sourcedir,w);
					count += files.Length;
					foreach(string f in files)
					{
						alist.Add(Path.GetFileName(f));		
					}
						
				}
			}
			// A wildcard that matches nothing leaves count unchanged and is not a failure. A name
			// matched by two entries is added twice and stays duplicated in the result.
			if(count == 0 || count != alist.Count)
			{
				return new string[0];
			}
			else
			{
				string[] result = new string[alist.Count];
				for(int i=0;i<alist.Count;i++)
					result[i] = (string)alist[i];
				return result;
			}
		
		}



		//handler to disassemble the patterns remotely
		private void handlePatterns_Remote(FileMessage ftrans)
		{
			//disassemble the file send it to that component


			string source = ftrans.getSourceDir();
			// filename holds several names or patterns joined by ':', in the form sCopyFiles and
			// sMatchFiles build, which ends the string with a trailing ':'.
			string filename = ftrans.getFileName();
			//handle a string like a:*.*:c:*.times new roman,*.calculator
			//simplfy it into file
			//first handle the patterns
			string[] wildcards = filename.Split(':');
			//for each one get the pattern
			string[] files = resolvePatterns(source,wildcards);
				
			// Only the original message's file count is updated here; ftrans itself is not sent
			// from this method.
			ftrans.setFileCount(files.Length);
		
			foreach(string f in files)
			{
				//clone the transfer for each chunk
			
				//create a new FileTransfer
				FileMessage temp_ftrans = new FileMessage();

				//initialise its fields
				temp_ftrans.setSourceIp(ftrans.getDestIp());
				// Both this assignment and the per-chunk one below give each chunk ftrans's
				// destination IP as its source and ftrans's source IP as its destination.
				temp_ftrans.setDestIp(ftrans.getSourceIp());
				temp_ftrans.setSourceDir(ftrans.getSourceDir());
				temp_ftrans.setDestDir(ftrans.getDestDir());
				temp_ftrans.setOperation_No(ftrans.getOperation_No());
				temp_ftrans.setType(ftrans.getType());
				temp_ftrans.setObjType(ftrans.getObjType());
				temp_ftrans.setOperationType(ftrans.getOperationType());
				temp_ftrans.setFileName(f);


				// A chunk count of -1 from getNoChunks skips the file, and nothing is sent for it.
				FileSend sendobj = new FileSend(temp_ftrans.getSourceDir(),f);

				temp_ftrans.setSendFlag(0);
				int no = sendobj.getNoChunks();
				if(no  != -1)
				{
					string sip = ftrans.getSourceIp();
					string dip = ftrans.getDestIp();

					// Every pass reuses the same temp_ftrans object, so chunk data, chunk count
					// and flags are overwritten for each chunk before buildMessage and send run on
					// it.
					for(int chunk=0;chunk<no;chunk++)
					{ 
						//the chunk travels in the same object that FileSend.SendFile() fills
						FileMessage  clone_ftrans = temp_ftrans;

						//Set the default file data as an empty string
						clone_ftrans.setFileData("");
						//set thr default chunk count
						clone_ftrans.setChunkCount(no);

						//call SendFile to write the file data to the object
						sendobj.sendFile(temp_ftrans,chunk);

						//set the send flag as the file data is obtained
						clone_ftrans.setSendFlag(0);

						//swap source and destination IP's before sending
						clone_ftrans.setSourceIp(dip);
						clone_ftrans.setDestIp(sip);

						//call the messagebuilder interface to send the file message
						MessageBuilder mb = new MessageBuilder();
						mb.buildMessage(clone_ftrans);
						mb.send();
						
					}
				}
			}
			return;


		}
		

		//public and external functions


		//copies files from host to local 
		//all files will have to reside in that directory
		//checks wether the source dirtectory is valid atleast
		public bool sCopyFiles(string type,string sourcedir,string destdir,string SourceIp, string destIp, string[] fileNames)
		{
			
			// Works like copyFiles, except that for type local all names travel as one ':'-joined
			// pattern string with file count -100, so the remote end resolves the patterns and the
			// real count. Example: {"*.txt","a.doc"} becomes "*.txt:a.doc:". The first
			// concatenation starts from null, which C# string concatenation treats as empty.
			L_OperationInfo opinfo = null;
			string[] fileNames_toUse = null;
			int opno = rand();
			
			// type must be "local" or "remote"; any other value leaves fileNames_toUse null, and
			// the foreach below needs it.
			if(type == "local")
			{
				//all the names go to the remote end as one pattern string
				fileNames_toUse = new string[1];

				foreach (string s in fileNames)
				{
					fileNames_toUse[0] = fileNames_toUse[0] + s + ":";
				}

				// -100 marks an unknown file count here and in the messages. updateLocalTabSuccess
				// checks for it and then only logs that the request was sent.
				opinfo = new L_OperationInfo(destIp,-100,fileNames_toUse,"filetransfer","copy");
				opinfo.RecordDestDir(destdir);
			}

			if(type == "remote")
			{
				// For remote type the patterns are resolved here. An empty result still creates
				// the Hlocal entry, but the loop enqueues nothing.
				fileNames_toUse  = resolvePatterns(sourcedir,fileNames);
				opinfo = new L_OperationInfo(destIp,fileNames_toUse.Length,fileNames_toUse,"filetransfer","copy");
				opinfo.RecordDestDir(destdir);
			}
						

			//add the hash table entry

			lock(Hlocal)
			{ 
				// Hashtable.Add throws on a duplicate key; rand() chose opno so that it is not yet
				// in Hlocal.
				Hlocal.Add(opno,opinfo);
			}
			
			foreach(string f in fileNames_toUse)
			{
				//create a filetransfer object
				FileMessage obj = new FileMessage();

				//fill in the parameters of it
				obj.setOperation_No(opno);

				obj.setDestDir(destdir);
				obj.setDestIp(destIp);
				obj.setSourceIp(SourceIp);
			
				obj.setSourceDir(sourcedir);
				obj.setSendFlag(1);

				//For patterns the file count will be resolved on the remote end
				if(type == "local")
					obj.setFileCount(-100);
				else 
					obj.setFileCount(fileNames_toUse.Length);

				obj.setFileName(f);
				obj.setType(type); 
				obj.setOperationType("copy");
				obj.setObjType("filetransfer");
				

				// Each message enters with send flag 1, which removeFromQ passes to handleLocal or
				// handleRemote as an outgoing request.
				FileRecvQ.enQ(obj);
		
			}
			return true; 

		}

		//matches files from host to local 
		//all files will have to reside in that directory
		//checks wether the source dirtectory is valid atleast
		public bool sMatchFiles(string type,string sourcedir,string destdir,string SourceIp, string destIp, string[] fileNames)
		{
			
			// Same as sCopyFiles except the operation type is "match", which makes completion
			// clear the destination directory before the temp directory is copied in.
			L_OperationInfo opinfo = null;
			string[] fileNames_toUse = null;
			int opno = rand();
			
			if(type == "local")
			{
				//all the names go to the remote end as one pattern string
				fileNames_toUse = new string[1];

				foreach (string s in fileNames)
				{
					fileNames_toUse[0] = fileNames_toUse[0] + s + ":";
				}

				opinfo = new L_OperationInfo(destIp,-100,fileNames_toUse,"filetransfer","match");
				opinfo.RecordDestDir(destdir);
			}

			if(type == "remote")
			{
				fileNames_toUse  = resolvePatterns(sourcedir,fileNames);
				opinfo = new L_OperationInfo(destIp,fileNames_toUse.Length,fileNames_toUse,"filetransfer","match");
				opinfo.RecordDestDir(destdir);
			}
						

			//add the hash table entry

			lock(Hlocal)
			{ 
				Hlocal.Add(opno,opinfo);
			}
			
			foreach(string f in fileNames_toUse)
			{
				//create a filetransfer object
				FileMessage obj = new FileMessage();

				//fill in the parameters of it
				obj.setOperation_No(opno);

				obj.setDestDir(destdir);
				obj.setDestIp(destIp);
				obj.setSourceIp(SourceIp);
			
				obj.setSourceDir(sourcedir);
				obj.setSendFlag(1);

				//For patterns the file count will be resolved on the remote end
				if(type == "local")
					obj.setFileCount(-100);
				else 
					obj.setFileCount(fileNames_toUse.Length);

				obj.setFileName(f);
				obj.setType(type); 
				obj.setOperationType("match");
				obj.setObjType("filetransfer");
				

				FileRecvQ.enQ(obj);
		
			}
			return true; 

		}
		
		/*sourcedir is relative to the remote end and thus is only an information field for the local machine ie the call
		 *fileNames are the names of the files to be copied which have to be prepared on the local machine since they
		 *	serve as patterns and must be dealt with on the local machine.
		 */
		public bool copyFiles(string type,string sourcedir,string destdir,string SourceIp, string destIp, string[] fileNames)
		{
			
			// Unlike sCopyFiles, local-type names are sent one message per name, each carrying the
			// full name count, and remote-type names must all resolve or nothing is started.
			L_OperationInfo opinfo = null;
			string[] fileNames_toUse = null;
			int opno = rand();
			
			//the file transfer is initiated from remote end, the source directory specified is relative to the remote end
			if(type == "remote")
			{
				//resolve the patterns on the remote end
				fileNames_toUse  = resolvePatterns(sourcedir,fileNames);
			
				// An empty result means a plain name was missing or nothing matched at all. The
				// user is told through the log, and true is still returned with no Hlocal entry
				// made.
				if(fileNames_toUse.Length == 0)
				{
					LogMessage("File Copy Operation Failed..One or more files could not be found on source machine.");
					return true;

				}

				opinfo = new L_OperationInfo(destIp,fileNames_toUse.Length,fileNames_toUse,"filetransfer","copy");
				opinfo.RecordDestDir(destdir);
			}


			else if(type == "local")
			{
				//send the file names to the remote host on which the files would be resolved
				fileNames_toUse  = fileNames;

				// For local type the names are passed on unresolved. destdir and the operation
				// type recorded here are what later failure and timeout messages read.
				opinfo = new L_OperationInfo(destIp,fileNames_toUse.Length,fileNames_toUse,"filetransfer","copy");
				opinfo.RecordDestDir(destdir);
			}


			//first make an entry in the local operations hash table
			
			lock(Hlocal)
			{
				Hlocal.Add(opno,opinfo);
			}

			

			//Ready! Go! For each of then names queue the items, which the send Q will dequeue and send to the 
			//remote machine as requests

			foreach(string f in fileNames_toUse)
			{
				//create a filetransfer object
				FileMessage obj = new FileMessage();

				//fill in the parameters of it
				obj.setOperation_No(opno);

				obj.setDestDir(destdir);

				obj.setDestIp(destIp);
				obj.setSourceIp(SourceIp);
			
				obj.setSourceDir(sourcedir);
				obj.setSendFlag(1);

				//The file count will always be known on this side
				obj.setFileCount(fileNames_toUse.Length);

				obj.setFileName(f);
				obj.setType(type); 
				obj.setOperationType("copy");
				obj.setObjType("filetransfer");
		
				FileRecvQ.enQ(obj);
		
			}
			return true;

		}


		/// <summary>
		/// Starts a copy of a single registry file. The name only has to contain ".reg" somewhere,
		/// in any case, since LastIndexOf only tests that it is present, and it must not be an
		/// existing directory. Otherwise false is returned before any state changes.
		/// </summary>
		public bool RcopyFiles(string type,string sourcedir,string destdir,string SourceIp, string destIp, string fileName)
		{
			
			//if the file is not the registry file then return failure
			

			//do a bad job of checking wether the file is actually a registry file
			//just checking the extension is not very safe option as someone else
			//might also end up with a filename.reg which could be anything

			int check = fileName.ToLower().LastIndexOf(".reg");
			if(check == -1)
				return false;


			//check wether the file is actually not a directory
			if(Directory.Exists(fileName))
				return false;


			L_OperationInfo opinfo = null;
			string[] fileNames_toUse = null;
			int opno = rand();
			
			//pass it on to the remote machine
			fileNames_toUse  = new string[1];
			fileNames_toUse[0] = fileName;

			// The "regfiletransfer" type makes completion skip the backup step and report through
			// _ftpregcommunication instead of the log.
			opinfo = new L_OperationInfo(destIp,1,fileNames_toUse,"regfiletransfer","copy");
			opinfo.RecordDestDir(destdir);
			
			//first make an entry in the local operations hash table
			
			lock(Hlocal)
			{
				Hlocal.Add(opno,opinfo);
			}
				
			
			//Ready! Go! queue the item, which the send Q will dequeue and send to the 
			//remote machine as request

				//create a filetransfer object
			FileMessage obj = new FileMessage();

				//fill in the parameters of it
			obj.setOperation_No(opno);

			obj.setDestDir(destdir);

					
			obj.setDestIp(destIp);
			obj.setSourceIp(SourceIp);
			
			obj.setSourceDir(sourcedir);
			obj.setSendFlag(1);

			//The file count will always be known on this side
			obj.setFileCount(fileNames_toUse.Length);

			obj.setFileName(fileName);
			obj.setType(type); 
			obj.setOperationType("copy");
			obj.setObjType("regfiletransfer");
		
			FileRecvQ.enQ(obj);
		
			return true;

		}


		
		//External functions meant to be called by Controller for Operation requset
		//matches files on the sourcedir and destdir get names of all files in both directory
		//if the files names match check thier creation ans write time attributes
		//files that mismatch are copied from source to dest
		public bool matchFiles(string type,string sourcedir,string destdir,string SourceIp, string destIp, string[] fileNames)
		{
			
			// Mirrors copyFiles step for step with operation type "match"; the difference shows
			// only when the receiver completes the operation.
			L_OperationInfo opinfo = null;
			string[] fileNames_toUse = null;
			int opno = rand();
			
			//this request was generated from the remote machine so dont do any pattern parsing for
			//sourcedirectory
			if(type == "remote")
			{
				
				//resolve the patterns on the remote machine's file system
				fileNames_toUse  = resolvePatterns(sourcedir,fileNames);
			
				if(fileNames_toUse.Length == 0)
				{
					// As in copyFiles, the failure is reported only through the log, and the
					// method still returns true.
					LogMessage("File Match Operation Failed..One or more files could not be found on source machine.");
					return true;

				}
				opinfo = new L_OperationInfo(destIp,fileNames_toUse.Length,fileNames_toUse,"filetransfer","match");
				opinfo.RecordDestDir(destdir);
			}

			//this request was generated on the local machine so take care of
			//patterns aggogating the files from working directory
			else if(type == "local")
			{
				//send the file names to the remote host on which the files would be resolved
				fileNames_toUse  = fileNames;
				opinfo = new L_OperationInfo(destIp,fileNames_toUse.Length,fileNames_toUse,"filetransfer","match");
				opinfo.RecordDestDir(destdir);
			}


			//first make an entry in the local operations hash table
			
			lock(Hlocal)
			{
				Hlocal.Add(opno,opinfo);
			}

			
			//Ready! Go! For each of then names queue the items, which the send Q will dequeue and send to the 
			//remote machine as requests

			foreach(string f in fileNames_toUse)
			{
				//create a filetransfer object
				FileMessage obj = new FileMessage();

				//fill in the parameters of it
				obj.setOperation_No(opno);

				obj.setDestDir(destdir);
				obj.setDestIp(destIp);
				obj.setSourceIp(SourceIp);
			
				obj.setSourceDir(sourcedir);
				obj.setSendFlag(1);

				//The file count will always be known on this side
				obj.setFileCount(fileNames_toUse.Length);

				obj.setFileName(f);
				obj.setType(type); 
				obj.setOperationType("match");
				obj.setObjType("filetransfer");

				//Queue the item, for the send Q to pick up
				//lock the Q
				lock(FileRecvQ)
				{
					FileRecvQ.enQ(obj);
				}
		
			}
			return true;


		}

		// external operations

		public bool rollBack(string type,string destdir,string srcIp, string destIp)
		{
			// Queues a rollback of destdir. The Hlocal entry uses the two-argument
			// L_OperationInfo, and the message carries no file name or operation type, only object
			// type "rollback" with send flag 1.
			int opno = rand();

			L_OperationInfo opinfo = new L_OperationInfo(destIp,"rollback");
			opinfo.RecordDestDir(destdir);
			
			//first make an entry in the local operations hash table
			lock(Hlocal)
			{
				Hlocal.Add(opno,opinfo);
			}
			
			FileMessage obj = new FileMessage();

			//fill in the parameters of it
			obj.setOperation_No(opno);

			obj.setSourceIp(srcIp);

			obj.setDestDir(destdir);
			obj.setDestIp(destIp);

			//set the type of this operation which will decide where
			//handleLocal()/handleRemote() is to handle
			obj.setType(type); 

			//ready to go
			obj.setSendFlag(1);

			obj.setObjType("rollback");
		
			//Queue the item, for the send Q to pick up
			lock(FileRecvQ)
			{
				FileRecvQ.enQ(obj);
			}
		
			return true;

		}
			
		//shut files transfer services
		public bool shutDown()
		{
			// rback is shut down before the receive thread is aborted. Thread.Abort raises
			// ThreadAbortException in removeFromQ at whatever step it has reached, including the
			// middle of a transfer.
			rback.shutDown();
			filerecv.Abort();
			return true;
		}

		//to push messages into the Q
		public static void pushInQ(FileMessage ftrans)
		{
			// Static entry point for handing in incoming messages; it uses whichever queue the
			// most recent constructor created.
			FileRecvQ.enQ(ftrans);
		}

		/*
		 * This method sets all default path's and dest dirs and completes the file transfer
		 * after the file transfer has trukly finished ie. no rollbacks are taking place
		 * rename the folder, copy folder, then remove the temp directory
		 */

		private bool completeFileTransferNoBackup(FileMessage ftrans)
		{
		
			// Runs only after updateRemoteOptable has reported the operation complete, which
			// guarantees that the Hremote entry exists. Only copy operations do any work here; any
			// other operation type returns true untouched.
			R_OperationInfo rop = (R_OperationInfo)Hremote[ftrans.getOperation_No()];
			
			if(rop.getOperationType() == "copy")
			{
				string dest = rop.getDestDir();
				/*
				 *this ensures that the folder name always ends with 
				 *a '\' if it is not - appends one! 
				 */
				rback.completeName(ref dest);

				
				// The existing destination file is deleted first, so the copy from the temp
				// directory replaces it instead of meeting an existing file.
				if(File.Exists(dest + ftrans.getFileName()))
					File.Delete(dest + ftrans.getFileName());
				
				
				//copy the temporary folder
				if( rback.copyDir(rop.getTempDir(),rop.getDestDir()) == true)
				{ 
					//remove the temp directory
					rback.removeTempDirectory(rop.getTempDir());	
					// On success the message's destination is set back to the real directory,
					// replacing the temp directory that updateRemoteOptable had put there; the ack
					// and the callbacks that follow read it.
					ftrans.setDestDir(rop.getDestDir());
				}
				else
				{
					// On failure the temp directory is kept, and the error stays on ftrans for
					// sendAck, which copies it when no explicit error is given.
					ftrans.setError(" Registry file could not be copied " );
					return false;
				}
			}
			return true;
		}

		/*
		 * This method sets all default path's and dest dirs and completes the file transfer
		 * after the file transfer has trukly finished ie. no rollbacks are taking place
		 * rename the folder, copy folder, then remove the temp directory
		 */

		private bool completeFileTransferBackup(FileMessage ftrans)
		{

			// Order matters here. The current destination is copied into a rollback directory
			// first, and any failure returns false before the destination is touched. Only then is
			// the temp directory copied in (copy), or the destination cleared and refilled
			// (match).
			R_OperationInfo rop = (R_OperationInfo)Hremote[ftrans.getOperation_No()];
			//get the backup directories
			
			string backupdir ="";

			if(ftrans.getType() == "remote")
				backupdir = rback.createRollBackDirectory(rop.getDestDir(),ftrans.getSourceIp());
			else if(ftrans.getType() == "local")
				backupdir = rback.createRollBackDirectory(rop.getDestDir(),ftrans.getDestIp());


			//copy the desdirectory to the backup directory, without which there is no rollback
			if(rback.copyDir(rop.getDestDir(),backupdir) == false)
				return false;
	



			//according to the operation type either copy the files to the desdir
			//or match the files ie. the temp dir could contain files which are not
			//in the des dir clear the destdir and then do the copy
			if(rop.getOperationType() == "copy")
			{
				if(rback.copyDir(rop.getTempDir(),rop.getDestDir()) == false)
				return false;
			}
			

			if(rop.getOperationType() == "match")
			{
				//clear dest directory
				if(rback.clearDir(rop.getDestDir()) == false)
					return false;

				//copy 
				if(rback.copyDir(rop.getTempDir(),rop.getDestDir()) == false)
					return false;
			}

			//remove the temp directory
			rback.removeTempDirectory(rop.getTempDir());	
			// The early returns above leave the temp directory in place; it is removed only on
			// full success.
			ftrans.setDestDir(rop.getDestDir());
			return true;

		}



		//upadates the Remote operations hash table when a file has recievd
		private bool updateRemoteOptable(FileMessage ftrans)
		{
	
			// Records one received chunk under its operation number and returns true only when
			// CheckAllfiles says every expected file is in. The first chunk of an operation
			// creates the temp directory and the R_OperationInfo. Every chunk, first or later, has
			// its destination rewritten to that temp directory, so FileRecv writes there.
			bool flag= false;

			string dip = ftrans.getSourceIp();
			int opno = ftrans.getOperation_No();
			//lock Hremote before doing any changes
			
			
			//create an R_OperationInfo object 
			lock(Hremote) 
			{
				if(Hremote.ContainsKey(opno) == false)
				{ 
					//get the temperory folder on this machine
					string temp = rback.createTempDirectory(ftrans.getDestDir(),ftrans.getSourceIp());

					//create a remote operations entry
					R_OperationInfo ropinfo = new R_OperationInfo(ftrans.getSourceIp(),ftrans.getDestDir(),ftrans.getFileCount(),ftrans.getOperationType());

					//record the chunkcount
					ropinfo.RecordChunk(ftrans.getFileName(),ftrans.getChunkCount());

					//record the ifno of this file - increment recieved count 
					//by one...
					if(ropinfo.RecordFileInfo(ftrans.getFileName()) == true && ropinfo.getStatus() == true)
					{
						//its complete log a message
						LogMessage("File Recieved:" + ftrans.getFileName() +
							" from : " + ftrans.getSourceIp());
					}
				
					//Set the source path in the file message to the temp path
					//the temp path on this machine
					ropinfo.RecordTempDir(temp);
					ftrans.setDestDir(temp);
				    

					//insert the item into the hashtable
					Hremote.Add(opno,ropinfo);
				
					//check for compeletion if complete advise the parent method
					if(ropinfo.CheckAllfiles() == true)
						flag = true;
				}
				else
				{ 
					//the operationid exists in the hastable
					//get the info from the corresponding entry
					R_OperationInfo ropinfo = (R_OperationInfo)Hremote[opno];
				
					//record the chunk count
					ropinfo.RecordChunk(ftrans.getFileName(),ftrans.getChunkCount());

					//record the file nfo
					if(ropinfo.RecordFileInfo(ftrans.getFileName()) == true && ropinfo.getStatus() == true)
					{
						//its complete log a message
						LogMessage("File Recieved:" + ftrans.getFileName() +
							" from : " + ftrans.getSourceIp());
					}
					//Set the source path in the file message to the temp path
					//the temp path on this machine
					ftrans.setDestDir(ropinfo.getTempDir());

					//check for compeletion if complete advise the parent method
					if(ropinfo.CheckAllfiles() == true)
						flag = true;
				}	
			}//Hremote release lock..
	
			return flag;
		
		}



		//Updates the local operation table when a SUCCESS report is recieved for a request
		//the updation consists of making the entry in the local operation table as completed
		private void updateLocalTabSuccess(FileMessage ftrans)
		{
			
			// Handles a Success status for an operation started here; operation numbers not in
			// Hlocal are ignored. A local-type message with file count -100 only logs that the
			// request went out. Otherwise markchunk and markfile update the entry, a message is
			// logged per file, and an OpTimer is created for the operation.
			string rip = ftrans.getDestIp();

			int opno = ftrans.getOperation_No();
			
			//obatin a lock on the Local Operations Hast table
			lock(Hlocal)
			{	
				if(Hlocal.ContainsKey(opno))
				{
					L_OperationInfo lopinfo = (L_OperationInfo)Hlocal[opno];
						
					//update the chunk count
					//if the file count is -100 then just log the request sent message
					if(ftrans.getFileCount() == -100 && ftrans.getType() == "local")
					{
						//enable on demand timers
						OpTimer opt = new OpTimer(this,ftrans.getOperation_No());

						LogMessage(ftrans.getObjType() + "Request sent to " + ftrans.getDestIp() +"for" + ftrans.getOperationType() + "ing files to " + ftrans.getSourceIp());
						
						
					}
					else
					{
						//this condition is for success messages from remote machines

						if(lopinfo.markchunk(ftrans.getFileName()) && ftrans.getType() == "remote")
						{
							LogMessage(" " + ftrans.getFileName() + " Sent to : " + ftrans.getDestIp());
						}
			
						//update the file count
						if(lopinfo.markfile(ftrans.getFileName()))
						{
							
							if(ftrans.getType() == "local")
							{
								LogMessage(ftrans.getObjType() + "Request sent to " + ftrans.getDestIp() +"for" + ftrans.getOperationType() + "ing files to " + ftrans.getSourceIp());
							}
							
							//enable on demand timers
							OpTimer opt = new OpTimer(this,ftrans.getOperation_No());
						}
					}	
				}
			}
			return;


		}
		
		//deletes the entry in the local operation table based on the report message
		//the corresponding entry in the hash table is removed and a logg message is sent
		//this function is called when there is an error in the opeation
		//stop any timer associated with this operation
		private void deleteLocalOpTableEntry(FileMessage ftrans)
		{

			// Handles a Failure status. The peer's error is always logged, followed by a summary
			// built from the Hlocal entry's object type; any other object type gets no summary
			// because s stays empty. The entry and its timer are then removed.
			string s = "";
			int opno = ftrans.getOperation_No();
			//lock the LocalOp Table
			lock(Hlocal)
			{	
				if(Hlocal.ContainsKey(opno))
				{
					L_OperationInfo lopinfo = (L_OperationInfo)Hlocal[opno];
					string objectType = lopinfo.getObjectType();
					string operationType =lopinfo.getOperationType();
					
					if(objectType == "rollback")
						s = "RollBack Operation on " + lopinfo.getDestDir() +
							" failed ";
					else if(objectType =="filetransfer" || objectType == "regfiletransfer")
						s = operationType + " Operation on " + lopinfo.getDestDir() +
							" failed " ;
				
					//generate the error message and send it to the qLog
					//to let the user know about the error
					LogMessage(" Failure : " + ftrans.getError());
					if(s != "")
						LogMessage(s);
					//delete the corresponding entry in the local to avoid
					//sending of any entries that we have not catered to
					Hlocal.Remove(opno);

					//remove the corresponding timer
					DeleteTimer(opno);
				}
				
			}
			

		}




//methods to handle queued requests

		public void removeFromQ()
		{
			// Dispatch order matters. A message with a Success or Failure status is handled only
			// as a status report, whatever its object type. Otherwise rollback, file transfer and
			// ack messages are routed by object type and type, and anything else is dropped.
			while(true)
			{
				//create a file transfer object
				FileMessage ftrans = new FileMessage();

				//obtain file from the Q
				ftrans = (FileMessage)FileRecvQ.deQ();

		
				if(ftrans.getStatus() == "Success")
				{
					updateLocalTabSuccess(ftrans);
				}


				else if(ftrans.getStatus() == "Failure")
				{
					deleteLocalOpTableEntry(ftrans);
				}

				else if(ftrans.getObjType() == "rollback" && ftrans.getType() == "local")
				{
					handleLocalRollBack(ftrans);
				}
			
				else if(ftrans.getObjType() == "rollback"  && ftrans.getType() == "remote")
				{
					handleRemoteRollBack(ftrans);
				}

				//if the object type is file transfer then this is a
				//normal file transfer operation
				else if(ftrans.getObjType() == "filetransfer" || ftrans.getObjType() == "regfiletransfer")
				{
					// A file-transfer message whose type is neither local nor remote falls through
					// and is dropped.
					if(ftrans.getType() == "local")
					{
						handleLocal(ftrans);}
					else if(ftrans.getType() == "remote")
					{
						handleRemote(ftrans);
					}
				}
				else if(ftrans.getObjType() == "ackpass" || ftrans.getObjType() == "ackfail")
				{
					// Acks are routed on object type alone; sendAck never sets a type on them.
					handleAck(ftrans);

				}
    		}
		}
		
		//handles the ack messages from the remote machine on local machine
		//interprets the value of the flag and takes action accordingly
		//if failure is returned calls interface to log the message to let the user
		//know about the error
		private void handleAck(FileMessage ftrans)
		{
			
			// Closes an operation started here. A regfiletransfer ackpass calls FileSent; file
			// transfers and rollbacks get a pass or fail message logged. In every case the timer
			// and the Hlocal entry are removed, so a later RemoveTimer reports no timeout. An ack
			// for an operation not in Hlocal is ignored.
			int opno = ftrans.getOperation_No();
			string msg =null;
			
			if(Hlocal.ContainsKey(opno))
			{ 
				//fetch the operation info

				L_OperationInfo lop = (L_OperationInfo)Hlocal[opno];
			
				string objectType = lop.getObjectType();
				if(objectType == "regfiletransfer")
				{
					if(ftrans.getObjType() == "ackpass")
					{	
						//registry file transfer completed successfully
						_ftpregcommunication.FileSent(ftrans.getFileName(),ftrans.getSourceIp(),ftrans.getDestIp(),ftrans.getDestDir(),ftrans.getSourceDir());
					}
				}
				else
				{
					if(objectType == "filetransfer")
					{
						
						//take special care of ack fail
						if(ftrans.getObjType() == "ackfail")
						{						
							//set the status flag to fail,so that we don't send a
							//successfull ack at the end of opertion
						
							if(Hremote.ContainsKey(opno))
							{		
								// Hremote can hold the same operation number on this machine when
								// this side is also receiving the files; marking it false stops
								// further per-file received logs.
								R_OperationInfo rop = (R_OperationInfo)Hremote[opno];
								rop.setStatus(false);
							}
						
							//call interface that logs file transfer messages
							//like error in write,copy,match operation etc...
							LogMessage(ftrans.getError());

						}

						// The message names the operation type stored here and the destination
						// directory carried in the ack, which sendAck copied from the receiver's
						// message.
						msg = lop.getOperationType() + " operation on " + ftrans.getDestDir();
					}
					else if(objectType == "rollback")
						msg = "RollBack operation on  " + ftrans.getDestDir();
					
					
					//generate the success message
					if(ftrans.getObjType() == "ackpass")
						msg= msg + "  is Successful";
					else if(ftrans.getObjType() == "ackfail")
						msg= msg +  " has Failed";
				}

				//catch the error msg sent to queue incase of rollback
				if(objectType == "rollback" && ftrans.getObjType() =="ackfail")
					LogMessage(ftrans.getError());


					//call the interface to log message in q
				LogMessage(msg);


				//stop the corresponding timer
				DeleteTimer(opno);

				//finally remove the table entry
				lock(Hlocal)
				{
					Hlocal.Remove(opno);
				}
				
			}
			

		}


		/// <summary>
		/// Handles local-type file-transfer messages. With send flag 1 it is a new request from
		/// this machine: the flag is cleared and the message sent on. With send flag 0 and no file
		/// data it is a read request: every chunk of the named file is read and sent back with IPs
		/// swapped. With data it is a chunk for an operation in Hlocal: it is written to the temp
		/// directory and, once the last file arrives, the operation is completed and its entries
		/// removed.
		/// </summary>
		private void handleLocal(FileMessage ftrans)
		{
					
			//its a request
			if(ftrans.getSendFlag()==0)
			{	
								
				
				//check wether the file data is empty
				if(ftrans.getFileData() == "")
				{
					//create FileSend object for the file
					FileSend sendobj = new FileSend(ftrans.getSourceDir(),ftrans.getFileName());

					//Obtain the no of chunks in the file
					int no = sendobj.getNoChunks();
				
					//check for error check here if there are no files present
					//the below block wil be executed else part will be skipped
					if(no  != -1)
					{
						string sip = ftrans.getSourceIp();
						string dip = ftrans.getDestIp();

						for(int i=0;i<no;i++)
						{ 
							//clone an object before giving it to FileSend.SendFile()
							FileMessage  temp_ftrans = new FileMessage();
							// temp_ftrans now refers to ftrans itself, so the calls below and
							// sendFile all change one object. The IPs come from sip and dip, saved
							// before the loop, which keeps every chunk swapped the same way
							// instead of flipping back on alternate passes.
							temp_ftrans = ftrans;

							//Set the default file data as an empty string
							temp_ftrans.setFileData("");
							//set thr default chunk count
							temp_ftrans.setChunkCount(no);

							//call SendFile to write the file data to the object
							int ret = sendobj.sendFile(ftrans,i);
						
							// sendFile returning 1 means the chunk's data is in the object. Any
							// other value stops the loop, so the chunks already sent are followed
							// by a failure ack.
							if(ret == 1)
							{ 
								//set the send flag as the file data is obtained
								temp_ftrans.setSendFlag(0);

								//swap source and destination IP's before sending
								temp_ftrans.setSourceIp(dip);
								temp_ftrans.setDestIp(sip);

								//call the messagebuilder interface to send the file message
								MessageBuilder mb = new MessageBuilder();

								mb.buildMessage(temp_ftrans);
								mb.send();
							}
							else
							{
								// This side is answering a request, so the requester learns of the
								// read failure through a failure ack rather than a log entry here.
								ReadError(ftrans,"remotemachine");
								break;
							}	

						}
					}
					else
					{
						ReadError(ftrans,"remotemachine");
					}
				}
				else
				{
					//its chunk of data write the data to file

					bool remote_flag = false;

					
					// Chunks are accepted only for operations this machine started; a chunk for an
					// unknown operation number is neither written nor tracked.
					if(Hlocal.ContainsKey(ftrans.getOperation_No()))
					{
						// Called before the write, so the message's destination already points at
						// the temp directory when FileRecv is created.
						remote_flag= updateRemoteOptable(ftrans);

						//create a FileRecv object for writing this file		
						FileRecv recvobj = new FileRecv(ftrans.getDestDir(),ftrans.getFileName());
				
						//call recvFile to do the operation
						int ret = recvobj.recvFile(ftrans.getFileData(),ftrans.getTime());
						
						// recvFile returning 0 is a failed write. Completion is skipped for this
						// chunk, and WriteError has marked the operation's status false.
						if(ret == 0)
						{
							//this means the write failed..
							//take remedical action
							WriteError(ftrans,"localmachine");
							remote_flag= false;
						}
					}
					

					//there will be files for this operation yet to come so return without 
					//completing post - processing of file interaction

					//if the remote flag is true the transfer is complete 
					if(remote_flag == true && Hlocal.ContainsKey(ftrans.getOperation_No()))
					{
						// Registry files skip the backup and report to _ftpregcommunication;
						// FileReceived is called only when completion succeeds.
						if(ftrans.getObjType() == "regfiletransfer")
						{
							if(completeFileTransferNoBackup(ftrans)==true)
								_ftpregcommunication.FileReceived(ftrans.getFileName(),ftrans.getSourceIp(),ftrans.getDestIp(),ftrans.getSourceDir(),ftrans.getDestDir());

						}
						else
						{
							//call out log function that logs a message
							if(completeFileTransferBackup(ftrans) == true)
								LogMessage("Remote to local " + ftrans.getOperationType()+ " operation completed ");
							else
								LogMessage("Remote to local " + ftrans.getOperationType()+ " operation failed ");
								
						}

						//remove the corresponding entry from the remote table
						if(Hremote.ContainsKey(ftrans.getOperation_No()))
							Hremote.Remove(ftrans.getOperation_No());
											
						//remove the corresponding timer
						DeleteTimer(ftrans.getOperation_No());
							
						//finally remove the entry from the Local operation table
						if(Hlocal.ContainsKey(ftrans.getOperation_No()))
							Hlocal.Remove(ftrans.getOperation_No());
					}
				}
			}//end of if for request type part...
				
				//for ack set the flag to zero and send it to the client
			else if(ftrans.getSendFlag() == 1)
			{
				// With the flag at 0 and no file data, the message has the shape that
				// handleLocal's read-request branch expects.
				ftrans.setSendFlag(0);

				//call the messagebuilder interface to send the file message
				MessageBuilder mb = new MessageBuilder();
				mb.buildMessage(ftrans);
				mb.send();



			}
				
		}

		/// <summary>
		/// Handles remote-type file transfers, where the initiator holds the files. Send flag 1
		/// with an Hlocal entry is a request started here: each chunk of the file is read and sent
		/// without swapping IPs. Send flag 0 is a received chunk: it is recorded and written to the
		/// temp directory. When all files are in, the operation is completed, acked to the sender
		/// and dropped from Hremote.
		/// </summary>
		private void handleRemote(FileMessage ftrans)
		{
			//catch all events that occur on this machine based on the Operation No
			
			//for a remote machine the operations are only two (viz)
			//filetransfer (copy and match)
			//rollback
			L_OperationInfo localop;
			
			// Hashtable's indexer returns null for a missing key, so localop is null for
			// operations not started here; it is used only inside the branch that checks Hlocal.
			localop = (L_OperationInfo)Hlocal[ftrans.getOperation_No()];


			if(ftrans.getSendFlag() == 1 && Hlocal.ContainsKey(ftrans.getOperation_No()) )
			{
				//its a request
				//create FileSend object for the file
				FileSend sendobj = new FileSend(ftrans.getSourceDir(),ftrans.getFileName());
				
				//Obtain the no of chunks in the file
				int no = sendobj.getNoChunks();
			
				//record the chunk info in the local operation
				localop.RecordChunk(ftrans.getFileName(),no);

				if(no  != -1)
				{
					for(int i=0;i<no;i++)
					{ 
						//clone an object before giving it to FilSend::SendFile()
						FileMessage  temp_ftrans = new FileMessage();
						// As in handleLocal, temp_ftrans is the same object as ftrans; sendFile
						// fills it, and the send flag is cleared before each chunk goes out.
						temp_ftrans = ftrans;

						//set the default chunk count
						temp_ftrans.setChunkCount(no);

						//call SendFile to write the file data to the object
						int ret = sendobj.sendFile(temp_ftrans,i);
					
						if(ret == 1)
						{
							//set the send flag as the file data is obtained
							temp_ftrans.setSendFlag(0);
							MessageBuilder mb = new MessageBuilder();

							mb.buildMessage(temp_ftrans);
							mb.send();
						}
						else
						{
							
							// This machine is the sender and the read failed, so its own Hlocal
							// entry is removed and the error logged; no ack is sent.
							ReadError(ftrans,"localmachine");

							break;
						}				
					}

				}
				else
				{
					ReadError(ftrans,"localmachine");

				}

			}
			
			//for a remotemachine op could mean file recived
			//for a localmachine op always means ack
			//create a FileRecv object for writing this file	
						
			
			else if(ftrans.getSendFlag() == 0)
			{

				// There is no Hlocal check here: the receiving machine tracks the operation only
				// in Hremote.
				bool remote_flag = updateRemoteOptable(ftrans);
				
				FileRecv recvobj = new FileRecv(ftrans.getDestDir(),ftrans.getFileName());
				
				//call recvFile to do the operation
				int ret = recvobj.recvFile(ftrans.getFileData(),ftrans.getTime());
			
				if(ret == 0)
				{
					//this means the write failed..
					//take remedical action
					WriteError(ftrans,"remotemachine");

					remote_flag= false;
				}
			
				//if all files for this operation have been recieved
				//then go ahead and complete the file appropriately viz
				//	- rename the destinaztion folder
				//	- copy the new folder to location
				//	- delete the temp folder
				//	- send ack

				if(remote_flag == true)
				{
					bool tempflag ;

					//do differently for different types of op
					//filetransfer (copy or match)
					//regfiletransfer

					if(ftrans.getObjType()=="regfiletransfer")
						tempflag = completeFileTransferNoBackup(ftrans);
					else
						tempflag = completeFileTransferBackup(ftrans);
					
					// The ack reports whether completion succeeded. With no explicit error,
					// sendAck passes on any error the completion step left on ftrans.
					sendAck(ftrans,tempflag,"");
					
					//if the operation is erroneous then the local op entry is removed there itself
					Hremote.Remove(ftrans.getOperation_No());
				}
			}
		}
		
		//sends negative message to the client and logs the message	
		//deletes the operation entry from hash table
		private void ReadError(FileMessage ftrans,string type)
		{

			// "localmachine" means this side started the operation: its Hlocal entry is removed
			// and the user is told through the log. "remotemachine" means this side is serving a
			// request: the error travels back in a failure ack.
			if(type == "localmachine")
			{
				//create the message
				string str = "Error: Could not read " + ftrans.getFileName();
				//append operation of this operation
				string str1 = ftrans.getOperationType() + " Operation Failed ";
					
				//remove the corresponding entry in the hash table
				//lock Hlocal
				lock(Hlocal)
				{
					if(Hlocal.ContainsKey(ftrans.getOperation_No()))
						Hlocal.Remove(ftrans.getOperation_No());
				}//release lock

				LogMessage(str);
				LogMessage(str1);
			}//end of if

			//take action only if the supplied machine type is remote machine
			//error only take negative action..ack must be sent ebfore completing 
			
			if(type == "remotemachine")
			{
				//create the error message and set it into the error member of the
				//filetransfer object
				string s = "Error: Could not read " + ftrans.getFileName();

				ftrans.setError(s);

				//send a ack message
				sendAck(ftrans,false,"");
			}
		}

		//sends negative message to the client and logs the message	
		//deletes the operation entry from hash table
		private void WriteError(FileMessage ftrans,string type)
		{
			// A failed write marks the Hremote entry's status false, which updateRemoteOptable
			// checks before logging a file as received. With "localmachine" the failure is also
			// logged here; with "remotemachine" a failure ack goes to the initiator instead.
			if(type == "localmachine")
			{
				//create the message
				string s = "Error: Could not write " + ftrans.getFileName();
				
				string str1 = ftrans.getOperationType() + " Operation Failed ";
			
				
				//set the flag in Hremote to be false
				//lock Hremote
				lock(Hremote)
				{ 
					if(Hremote.ContainsKey(ftrans.getOperation_No()))
					{
					    R_OperationInfo rop = (R_OperationInfo)Hremote[ftrans.getOperation_No()];
						rop.setStatus(false);
					}
				}//release lock
	
				//call the interface to log operation related message
				LogMessage(s);
				LogMessage(str1);

				//no need to enter the error in the local table as this table
				//itself is the reference table here


			}

			//take action only if the supplied machine type is real machine
			if(type == "remotemachine")
			{		
				//create the error message and set it into the error member of the
				//filetransfer object
				string s = "Error: Could not write " + ftrans.getFileName();

				ftrans.setError(s);

				//send a ack message
				sendAck(ftrans,false,"");

				//set the flag to avoid sendign a success at the time of completion
				//lock Hremote
				lock(Hremote)
				{
					if(Hremote.ContainsKey(ftrans.getOperation_No()))
					{
						R_OperationInfo rop = (R_OperationInfo)Hremote[ftrans.getOperation_No()];
						rop.setStatus(false);
					}
				}
			}

		}


		//This method does the entire file tranfer on account of having rollback operations on 
		//change files sent by the client ie it acts as a remote.
		private void handleRemoteRollBack(FileMessage ftrans)
		{
			
			// On the initiator (send flag 1 with an Hlocal entry) the rollback request is sent on
			// with the flag cleared. On the machine that receives it (send flag 0) the directory
			// is rolled back, and an ack carries the result back.
			if(ftrans.getSendFlag() == 1 && Hlocal.ContainsKey(ftrans.getOperation_No()) )
			{
				ftrans.setSendFlag(0);
				//call the messagebuilder interface to send the file message
				MessageBuilder mb =  new MessageBuilder();
				mb.buildMessage(ftrans);
				mb.send();
			}

			else if(ftrans.getSendFlag() == 0)
			{
				//call the rollback static method
				string error ="";
			
				// The return value of rollBackDirectory decides the ack; on false, error holds the
				// text that sendAck puts into the failure ack.
				bool val = rback.rollBackDirectory(ftrans.getDestDir(),ftrans.getSourceIp(),ref error);
			
				//send ack only for errors as remote machine
				//will not log messages
				if(val == true)
					sendAck(ftrans,true,"");
				else if(val == false)
					sendAck(ftrans,false,error);
					
			}
		}


		//handles the rollback operation initiated by the local machine
		//calls rollBackDirectory function,which returns a bool,true if
		//the operation was successfull,false if the operation failed
		//logs the message in the Q after getting the success of status
		private void handleLocalRollBack(FileMessage ftrans)
		{
			//get the default error status
			if(ftrans.getSendFlag() == 1)
			{
				//call the rollback static method
				string error ="";
			
				// A local rollback runs on this machine straight from the queued request, and its
				// result is only logged here.
				bool val = rback.rollBackDirectory(ftrans.getDestDir(),ftrans.getSourceIp(),ref error);
			
				//based on the flag log the message to the client
				if(val == true)
				{
					//generate the success message

					LogMessage(" RollBack Completed on " + ftrans.getDestDir());
				}
				//if this returns false then it is an	
				else if(val == false)
				{
					LogMessage("RollBack Operation Failed " + ftrans.getDestDir() + " " + error);
				}

			}
		}

		//sends Ack to the client on success completion of file operation
		private void sendAck(FileMessage ftrans,bool status,string error)
		{

			//create a new FileTransfer
			FileMessage temp_ftrans = new FileMessage();

			//initialise its fields
			temp_ftrans.setOperation_No(ftrans.getOperation_No());

			//set its objtype to ack(pass or fail)
			if(status == true)
				temp_ftrans.setObjType("ackpass");
			else if(status == false)
				temp_ftrans.setObjType("ackfail");

			// A fresh message is built, so the received one is left as it was; operation number,
			// operation type, directories and file name are copied over. No type is set, since the
			// receiver routes acks by object type alone.
			temp_ftrans.setOperationType(ftrans.getOperationType());
			//set the send flag to 0
			temp_ftrans.setSendFlag(0);

			temp_ftrans.setDestDir(ftrans.getDestDir());

			//set the source and destIp appropriately here
			//as the current objext is already marked by a 
			//sndflag of 0
			temp_ftrans.setSourceIp(ftrans.getDestIp());
			// The IPs are swapped so that the ack goes back to whoever sent the message being
			// answered.
			temp_ftrans.setDestIp(ftrans.getSourceIp());

			temp_ftrans.setSourceDir(ftrans.getSourceDir());

			temp_ftrans.setFileName(ftrans.getFileName());

			// An explicit error argument wins; otherwise whatever error ReadError, WriteError or a
			// completion step left on ftrans is passed along.
			if(error != "")
				temp_ftrans.setError(error);
			else
				temp_ftrans.setError(ftrans.getError());

			//call the messagebuilder interface to send the file message
			MessageBuilder mb = new MessageBuilder();
			mb.buildMessage(temp_ftrans);
			mb.send();


		}
		
	}
}
