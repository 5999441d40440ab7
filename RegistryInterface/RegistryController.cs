/*
 * Runs registry services for local callers and for remote peers, pairing every outgoing request
 * with a reply that comes back later through a queue. Public methods validate their input and
 * build a RegistryMessage stamped with a fresh operation ID. They record the caller's
 * RepRegKeyObject under that ID, then either serve the request at once through RegistryEditing or
 * send it over the network with MessageBuilder. Incoming messages are handed to enqueue, and a
 * background thread takes them from a private blocking queue and dispatches them by message type.
 * Request handlers perform the operation on this machine and send a reply back with the two
 * addresses swapped. Reply handlers find the stored reply object by operation ID, or push a
 * ReportingMessage onto the shared reporting queue. Addresses travel as "ip:port" strings: they
 * are split on ':' and reduced to bare IPs while the editing, backup and rollback objects use
 * them, and the port is added back just before a message is sent.
 */
using System;
using System.Net;
using System.IO;
using System.Collections;
using System.Threading;
using BlockQueue;
using MessageBuilderRef;
using ReportingRecvQueue;
using ReportingMessageRef;
using FTPREGCOM;
using FileTransfer;
using P2PCS;

namespace RegistryInterface
{
	/////////////////////////////////////////////////////////////////////////////
	// RegistryController.cs - Processes all Registry Editing Requests         //
	/////////////////////////////////////////////////////////////////////////////
	/*
	 * Package Operations:
	 * -------------------
	 * This package contains a Registry Controller class that processes the registry 
	 * editing requests. This Registry Controller is a service provider for the 
	 * Kernel Controller. A request queue is persistent within the Service
	 * Provider, to service each of the requests in Queue. A Registry Editor, a File
	 * Handler, a Backup and a Rollback Controller are instantiated within the 
	 * Service Provider. A Service Consumer provides it services by enqueuing a 
	 * request in the queue of a service provider. The editing operation desired is
	 * also passed as an object, as a property of the message object.
	 */
	/////////////////////////////////////////////////////////////////////////////
	/////////////////////////////////////////////////////////////////////////////
	/// 
	/// <summary>
	/// Purpose: Service Provider for Registry Editing Requests
	/// 
	/// Operational Details:
	///  RegistryController class implements a Regisstry Editing Service Provider, 
	///  which can be used to enqueue Registry Editing Requests, and have the 
	///  Registry Controller service them and queue replies in the Reply Queue.
	///  Registry Controller processes each of these requests and returns a 
	///  success or failure message to the Kernel Controller
	/// 
	/// Public Interface:
	///  getChildren(keyName, destIP, ref repObj);
	///  getValue(keyName, destIP, ref repObj);
	///  match(fileName, destIP, ref repObj);
	///  match(keyObj, destIP, ref repObj);
	///  match(entryName, entryValue, destIP, ref repObj);
	///  matchR(entryName, entryValue, destIP, ref repObj);
	///  matchL(fileName, remoteIP);
	///  delete(keyName);
	///  backUp(keyName, destIP);
	///  restoreKey(fileName, destIP);
	///  rollBack(keyName, destIP);
	///  saveStartupRegistry();
	///  rollbackToStartupState();
	///  shutDownRegistry();
	/// </summary>
	/// 
	public class RegistryController
	{		
		/// <summary>
		/// Inbound queue of RegistryMessage objects. Only enqueue adds to it and only pollQueue
		/// removes from it, so every received message is processed on the one poll thread, in
		/// arrival order.
		/// </summary>
		private BlockQueue.BlockingQueue bQ;
		/// <summary>
		/// Performs the actual registry reads and matches. It shares the rollback controller and
		/// the file handler with the backup object.
		/// </summary>
		private RegistryEditing _regEditing;
		private CRegistryBackup _regBackup;
		private CRegistryRollback _regRollback;
		/// <summary>
		/// One file handler is shared by the backup, rollback and editing objects. The directory
		/// settings made on it in the constructor apply to all three.
		/// </summary>
		private CRegistryFileHandler _regFileHnd;
		private System.Threading.Thread pollThread;
		/// <summary>
		/// Operation counter. It is changed only inside getOpID while holding _opIDLock.
		/// </summary>
		private ulong _opID;
		/// <summary>
		/// Private lock object that serializes the increment-and-read in getOpID.
		/// </summary>
		private readonly object _opIDLock = new object();
		/// <summary>
		/// A single builder is reused for every outgoing message. Each send is preceded by a
		/// buildMessage call on this same instance, which loads the message to transmit.
		/// </summary>
		private MessageBuilder _messageBuilder = null;
		/// <summary>
		/// Maps an operation ID string to the RepRegKeyObject the caller passed in. Reply handlers
		/// use rm.operationID to get the same object back, fill it and hand it to RecvQ. Entries
		/// are added under fresh IDs and are not removed by this class.
		/// </summary>
		private Hashtable hashController = null;
		/// <summary>
		/// Port this controller gives as its own. It is appended to the local IP to form the source
		/// address of outgoing messages and file transfers.
		/// </summary>
		private string _sourcePort;
		private FileController _ftp= null;
		private FtpRegCom _ftpregcommunication = null;
		/// <summary>
		/// Shared outbound queue to the reporting side. It receives ReportingMessage objects for
		/// status text and RepRegKeyObject objects carrying results or failed requests.
		/// </summary>
		private ReportingRecvQueue.BlockingQueue RecvQ = null;

		/// <summary>
		/// Setting null or "" falls back to "7070", the same default the constructor writes
		/// straight into the field.
		/// </summary>
		public string sourcePort
		{
			get{ return _sourcePort;}
			set
			{
				if(value == null || value == "")
					_sourcePort = "7070";
				else
					_sourcePort = value;

			}
		}

		/////////////////////////////////////////////////////////
		// function definition - getOpID
		/// <summary>
		/// Purpose: This gets the operation ID
		/// </summary>
		///
		/// Argument: None.
		///
		/// Returns: the operation id
		/////////////////////////////////////////////////////////

		private string getOpID()
		{
			// Called from caller threads by the public methods. The lock keeps two concurrent
			// callers from receiving the same number.
			string	opID = "";
			lock(_opIDLock)
			{
				// The first call after construction returns "1", the next "2", and so on. A ulong
				// counter will not wrap within any realistic run.
				_opID += 1;
				opID = System.Convert.ToString(_opID);
			}
			return opID;
		}

		/////////////////////////////////////////////////////////
		// function definition - RegistryController (constuctor)
		/// <summary>
		/// Purpose: This initializes the Registry Controller Class
		/// </summary>
		///
		/// Argument: None.
		///
		/// Returns: None
		/////////////////////////////////////////////////////////

		public RegistryController(FtpRegCom fregcom, ReportingRecvQueue.BlockingQueue recvQ, FileController ftp)
		{
			// Both transfer objects are only passed on to the file handler. The controller itself
			// uses them through _regFileHnd.
			_ftpregcommunication = fregcom;
			_ftp = ftp;
			// Create an Operation ID
			_opID = 0;

			// create blocking queue
			// this particular queue is not exposed to the external world
			bQ = new BlockQueue.BlockingQueue();
			// Created before any public method can run, because every request path stores its
			// reply object here.
			hashController = new Hashtable();

			// instantiate the Registry File Handler
			_regFileHnd = new CRegistryFileHandler(_ftpregcommunication, _ftp);
			// All paths are relative to the process's current directory. This is why several
			// methods step out of a "~REG", "~RBK" or "~RBKLOCAL" directory before doing file
			// work.
			_regFileHnd.pathName = @".\";
			_regFileHnd.rollbackDirectory = @".\~RBK\";
			_regFileHnd.backupDirectory = @".\~REG\";
			// Passed through unchanged. The unit and use of this timeout belong to
			// CRegistryFileHandler.
			_regFileHnd.fileTimeout = 180;

			// instantiate the Registry Rollback Class
			_regRollback = new CRegistryRollback(_regFileHnd);
			// The same ".\~RBK\" string is given to the file handler above, so both objects refer
			// to one rollback folder.
			_regRollback.rollbackDirectory = @".\~RBK\";
			// A separate folder that only the rollback object is told about. localrollBack works
			// through that object.
			_regRollback.localrollbackDirectory = @".\~RBKLOCAL\";

			// instantiate the Registry Backup Class - passing rollback controller obj
			_regBackup = new CRegistryBackup(_regFileHnd, _regRollback);
			// Matches the file handler's backupDirectory, so backup files are written where matchL
			// and the transfer code look for them.
			_regBackup.backupDirectory = @".\~REG\";

			// instantiate the Registry Editing Class
			_regEditing = new RegistryEditing(_regRollback, _regFileHnd);

			// Created once and shared by the poll thread and caller threads for every send.
			_messageBuilder = new MessageBuilder();

			_sourcePort = "7070";
			// IsBackground keeps this endless loop from holding the process open at exit. The
			// thread starts inside the constructor, so the controller is ready for enqueue as soon
			// as it is built.
			pollThread = new Thread(new ThreadStart(this.pollQueue));
			pollThread.IsBackground = true;
			pollThread.Start();

			// Assigned after the thread starts. The poll thread is waiting on an empty bQ at this
			// point, and nothing can enqueue until the constructor has returned and callers hold
			// the instance.
			RecvQ = recvQ;
		}

		/////////////////////////////////////////////////////////
		// function definition - shutDownRegistry
		/// <summary>
		/// Purpose: This function gives a chance for user to restore the original 
		/// registry to the state before he/she used the system
		/// Postcondition: Regisrty and rollback folder are deleted and sub directories are killed
		/// </summary>
		///
		/// Argument: None.
		///
		/// Returns: operation success true/false
		/////////////////////////////////////////////////////////

		public bool shutDownRegistry()
		{
			// Delegates to the file handler. Any exception from the cleanup is turned into a false
			// result rather than thrown to the caller.
			try
			{
				_regFileHnd.shutDownRegistry();
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - pollQueue
		/// <summary>
		/// Purpose: This service provider polls his queue for receiving incoming
		/// requests from service consumer
		/// </summary>
		///
		/// Argument: None.
		///
		/// Returns: None
		/////////////////////////////////////////////////////////

		private void pollQueue()
		{
			// Never exits. Each pass waits on bQ for the next message and processes it fully
			// before taking another, so replies and requests are handled one at a time.
			while(true)
			{
				// The cast holds because enqueue only accepts RegistryMessage objects.
				RegistryMessage _rmsg = (RegistryMessage)bQ.deQ();
				processMessage(ref _rmsg);
			}
		}

		/// <summary>
		/// A message carrying a communication status of "Success" or "Failure" is a notice about an
		/// earlier send, not a request or a reply. It is only reported and is never dispatched to a
		/// handler.
		/// </summary>
		private void processMessage(ref RegistryMessage _rmsg)
		{
			// if the communication layer has reported a status for the message
			if(_rmsg.commStatus == "Success" || _rmsg.commStatus == "Failure")
				SendMessageToReporting(MessageType.eERROR, " Communication returned " + _rmsg.commStatus + " for " + _rmsg.messageType.ToString());
			else
			{
				// make the service appropriate means
				switch(_rmsg.messageType)
				{
					// The backup, restore and rollback handlers take the key or file name and
					// address from the message and update that same message in place through ref.
					case RegEnumMsg.BACKUP_REQUEST:
						backupRequestRecv(_rmsg.regkeyObject.keyName, _rmsg.destinationIP, ref _rmsg);
						break;
					case RegEnumMsg.BACKUP_REPLY:
						backupReplyRecv(_rmsg.regkeyObject.keyName, _rmsg.destinationIP, ref _rmsg);
						break;
					case RegEnumMsg.RESTORE_REQUEST:
						restoreRequestRecv(_rmsg.fileName, _rmsg.destinationIP, ref _rmsg);
						break;
					case RegEnumMsg.RESTORE_REPLY:
						restoreReplyRecv(_rmsg.fileName, _rmsg.destinationIP, ref _rmsg);
						break;
					case RegEnumMsg.ROLLBACK_REQUEST:
						rollbackRequestRecv(_rmsg.regkeyObject.keyName, _rmsg.destinationIP, ref _rmsg);
						break;
					case RegEnumMsg.ROLLBACK_REPLY:
						rollbackReplyRecv(_rmsg.regkeyObject.keyName, _rmsg.destinationIP, ref _rmsg);
						break;
					// Match requests and replies are sorted into file, single-entry and whole-key
					// variants by matchRequest and matchReply.
					case RegEnumMsg.MATCH_REQUEST:
						matchRequest(_rmsg);
						break;
					case RegEnumMsg.MATCH_REPLY:
						matchReply(_rmsg);
						break;
					case RegEnumMsg.RETRIEVE_CHILDREN_REQUEST:
						getChildrenReqReply(_rmsg);
						break;
					case RegEnumMsg.RETRIEVE_CHILDREN_REPLY:
						getChildrenReply(_rmsg);
						break;
					case RegEnumMsg.RETRIEVE_VALUES_REQUEST:
						getValueReqReply(_rmsg);
						break;
					case RegEnumMsg.RETRIEVE_VALUES_REPLY:
						getValueReply(_rmsg);
						break;
					// Message types with no case here are dropped without a report.
					default:
						break;
				}			// end of switch
			}				// end of else
		}					// end of method processMessage
	
		/////////////////////////////////////////////////////////
		// function definition - enqueue
		/// <summary>
		/// Purpose: This function is the public interface to the service provider.
		/// enqueues the message in the private bQ BlockingQueue
		/// </summary>
		///
		/// Argument:
		///   ref rmsg - message to be enqueued in the bQ
		///
		/// Returns: operation success true/false
		/////////////////////////////////////////////////////////

		public bool enqueue(RegistryMessage rmsg)
		{
			// A null message is refused with false. Anything else is queued and true is returned
			// at once, before the message is processed.
			if(rmsg == null)
				return false;
			else
			{
				bQ.enQ(rmsg);
				return true;
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - getChildren
		/// <summary>
		/// Purpose: This function gets children under a key (public interface to Registry Controller Service)
		/// First Registry Message is constructed with all its values. Then the Registry Editing
		/// class (private instance) is queried for the corresponding editing functions. MessageBuilder is 
		/// initiliazed with the messageobject and starts to marshal and communicate the object to the 
		/// destination machine
		///
		/// Precondition: user must start the registry controller thread first
		/// </summary>
		///
		///
		/// Argument:
		///   string keyName - keyName to be operated upon
		///   string destIP - remote machine pointer on which the querying is to be performed
		///   ref RepRegKeyObject repObj - object that receives the reply
		///
		/// Returns: the key object
		/////////////////////////////////////////////////////////

		public RegKeyObject getChildren(string keyName, string destIP, ref RepRegKeyObject repObj)
		{
			// return RegKeyObject
			RegKeyObject keyObj = new RegKeyObject();

			// Local targets are served at once and the result is returned. For remote targets this
			// method only sends the request and returns an empty RegKeyObject; the result reaches
			// repObj later through getChildrenReply.
			try
			{
				// Extract just the IP portion of the destIP
				if(destIP == null)
					return new RegKeyObject();
				// destIP is expected as "ip:port". Only index 0 is used before the local/remote
				// decision. A remote destIP without ':' makes splitString[1] throw below, and the
				// catch then returns the empty keyObj.
				string[] splitString = destIP.Split(':');
				string[] SrcAddrs = new string[2];
				// The local address is looked up on every call, because it is part of the message
				// sent to the remote side.
				SrcAddrs[0] = GetLocalIP();
				SrcAddrs[1] = _sourcePort;

				// An invalid key name or IP returns an empty object and stores nothing in
				// hashController.
				if(!ValidityChecker.isValidString(keyName) || !ValidityChecker.isValidIP(splitString[0]))
					return keyObj;

				// otherwise
				RegistryMessage rm = new RegistryMessage();
				
				// send a unique operation ID
				rm.operationID = getOpID();
				
				// fill in the hash table for controller
				hashController[rm.operationID] = repObj;
				// Bare IP for now. The port is added only in the remote branch, just before
				// sending.
				rm.sourceIP = GetLocalIP();
				rm.destinationIP = splitString[0];

				// if it is a local operation
				if(ValidityChecker.isLocalOperation(splitString[0]))
				{
					// No network round trip happens here, so the message is typed as a reply
					// straight away. The result is returned to the caller directly, and repObj is
					// neither filled nor enqueued on this path.
					rm.messageType = RegEnumMsg.RETRIEVE_CHILDREN_REPLY;
					rm.errorMsgType = RegEnumErr.NO_ERROR;
					if(!_regEditing.getChildren(keyName, ref rm))
					{
						rm.errorMsgType = RegEnumErr.RETRIEVE_REPLY_ERROR;
						rm.errorText = " Error in Retrieve Reply ";
					}

					// On failure this still returns whatever getChildren left in rm.regkeyObject.
					// The caller can only see the failure through rm, which is not returned.
					return rm.regkeyObject;
				}

				// otherwise
				rm.messageType = RegEnumMsg.RETRIEVE_CHILDREN_REQUEST;
				// The children are read through the local editing object before the request is
				// sent. A failure there stops the send.
				rm.errorMsgType = RegEnumErr.NO_ERROR;
				if(!_regEditing.getChildren(keyName, ref rm))
				{
					rm.errorMsgType = RegEnumErr.RETRIEVE_REQUEST_ERROR;
					// On failure the partially filled key object is attached to repObj. repObj is
					// then queued after the error text, so the consumer waiting on it still
					// receives something.
					repObj.setkeyObj(rm.regkeyObject);
					rm.errorText = " Error in Retrieve Error ";
					// generate a Reporting message
					ReportingMessage reportingMsg = new ReportingMessage();
					reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
					reportingMsg.setMsgType((int)(MessageType.eERROR));
					reportingMsg.setMsg(rm.errorText);
					RecvQ.enQ(reportingMsg);
					RecvQ.enQ(repObj);
				}
				else
				{
					// The port from destIP and this controller's own port are appended only here,
					// turning both addresses into "ip:port" for MessageBuilder.
					rm.destinationIP += ":"+splitString[1];
					rm.sourceIP += ":"+SrcAddrs[1];
					// build a message which will be sent over the network
					_messageBuilder.buildMessage(rm);
					// initialize the message builder to the following host-port
					// and make it send the message  
					_messageBuilder.send();
				}
			}
			catch(Exception)
			{
				// Any exception, including a null repObj or a missing port in destIP, ends in an
				// empty key object. The caller is not told which step failed.
				return keyObj;
			}

			// the keyobject part of the registry message is returned
			return keyObj;
		}
		
		/// <summary>
		/// Purpose: This function serves a children request received from a remote machine
		/// and sends the reply back
		/// </summary>
		///
		/// Argument:
		///   RegistryMessage rm - message received
		/////////////////////////////////////////////////////////

		private void getChildrenReqReply(RegistryMessage rm)
		{
			// Runs on the machine that received a RETRIEVE_CHILDREN_REQUEST. On arrival
			// destinationIP is this machine's "ip:port" and sourceIP is the requester's "ip:port".
			try
			{
				// Both "ip:port" strings are split once and kept. The reply address is rebuilt
				// from these parts after the bare IPs have been used.
				string[] splitString = rm.destinationIP.Split(':');
				string[] splitString1 = rm.sourceIP.Split(':');
				rm.destinationIP = splitString[0];
				rm.sourceIP = splitString1[0];
				// A bad key name is not served. An error reply is still sent so the requester's
				// pending operation gets an answer.
				if(rm == null || !ValidityChecker.isValidString(rm.regkeyObject.keyName))
				{
					// get caught in exception
					rm.errorMsgType = RegEnumErr.RETRIEVE_REPLY_ERROR;
					rm.destinationIP = splitString1[0] + ":" + splitString1[1];
					rm.sourceIP = splitString[0] + ":" + splitString[1];
					// build a message which will be send over the network
					_messageBuilder.buildMessage(rm);
					// initialize the message builder to the following host-port
					// and make it send the message  
					_messageBuilder.send();
					return;
				}

				// The operation ID is left unchanged, so the requester can match this reply to its
				// stored reply object.
				rm.messageType = RegEnumMsg.RETRIEVE_CHILDREN_REPLY;
				rm.errorMsgType = RegEnumErr.NO_ERROR;
				// A lookup failure only changes the error type. The reply is sent either way.
				if(!_regEditing.getChildren(rm.regkeyObject.keyName, ref rm))
					rm.errorMsgType = RegEnumErr.RETRIEVE_REPLY_ERROR;

				// swap the addresses
				rm.destinationIP = splitString1[0] + ":" + splitString1[1];
				// Source and destination are swapped exactly as in the error branch above, then
				// the reply is built and sent.
				rm.sourceIP = splitString[0] + ":" + splitString[1];
				// build a message which will be send over the network
				_messageBuilder.buildMessage(rm);
			    // initialize the message builder to the following host-port
				// and make it send the message  
				_messageBuilder.send();
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Purpose: This function handles a children reply received from a remote machine
		/// </summary>
		///
		/// Argument:
		///   RegistryMessage rm - message received
		/////////////////////////////////////////////////////////

		private void getChildrenReply(RegistryMessage rm)
		{
			// Runs on the original requester when a RETRIEVE_CHILDREN_REPLY arrives.
			try
			{
				string[] splitString = rm.destinationIP.Split(':');
				string[] splitString1 = rm.sourceIP.Split(':');
				rm.destinationIP = splitString[0];
				rm.sourceIP = splitString1[0];
				RepRegKeyObject temp = new RepRegKeyObject();

				ReportingMessage reportingMsg = new ReportingMessage();
				// Any error flag from the remote side, a missing key name or a null child list
				// ends in a reported error. The stored reply object is not delivered in that case.
				if(rm == null || !ValidityChecker.isValidString(rm.regkeyObject.keyName)
					|| rm.regkeyObject.Children == null
					|| rm.errorMsgType != RegEnumErr.NO_ERROR)
				{				
					// get caught in exception
					rm.errorMsgType = RegEnumErr.RETRIEVE_REPLY_ERROR;
					// generate a Reporting message
					reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
					reportingMsg.setMsgType((int)(MessageType.eERROR));
					reportingMsg.setMsg(" RETRIEVE REPLY ERROR!");
					RecvQ.enQ(reportingMsg);
					return;
				}
				
				// From here on the reply is treated as good.
				rm.errorMsgType = RegEnumErr.NO_ERROR;

				// using the orignal operation ID to retrieve the hashtable IP
				temp = (RepRegKeyObject) hashController[rm.operationID];
				// temp is the same RepRegKeyObject the caller passed to getChildren. If the
				// operation ID is unknown, the lookup yields null, this call throws, and the empty
				// catch drops the reply without a report.
				temp.setkeyObj(rm.regkeyObject);
				// enqueue the registry Messsage object
				RecvQ.enQ(temp);
			}
			catch(Exception)
			{
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - getValue
		/// <summary>
		/// Purpose: This function gets value under a key (public interface to Registry Controller Service)
		/// First Registry Message is constructed with all its values. Then the Registry Editing
		/// class (private instance) is queried for the corresponding editing functions. MessageBuilder is 
		/// initiliazed with the messageobject and starts to marshal and communicate the object to the 
		/// destination machine
		///
		/// Precondition: user must start the registry controller thread first
		/// </summary>
		///
		///
		/// Argument:
		///   string keyName - keyName to be operated upon
		///   string destIP - remote machine pointer on which the querying is to be performed
		///   ref RepRegKeyObject repObj - object that receives the reply
		///
		/// Returns: the key object
		/////////////////////////////////////////////////////////

		public RegKeyObject getValue(string keyName, string destIP, ref RepRegKeyObject repObj)
		{
			// return RegKeyObject
			RegKeyObject keyObj = new RegKeyObject();

			// Same request pattern as getChildren. A null destIP throws on Split and ends in the
			// catch with an empty key object.
			try
			{
				string[] splitString = destIP.Split(':');
				string[] SrcAddrs = new string[2];
				SrcAddrs[0] = GetLocalIP();
				SrcAddrs[1] = _sourcePort;

				// Only the bare IP is kept in destIP. The port stays in splitString[1] for the
				// remote branch.
				destIP = splitString[0];

				// An invalid key name or IP returns an empty object before any operation ID is
				// used or stored.
				if(!ValidityChecker.isValidString(keyName) || !ValidityChecker.isValidIP(destIP))
					return keyObj;

				// otherwise
				RegistryMessage rm = new RegistryMessage();
				
				// send a unique operation ID
				rm.operationID = getOpID();
				
				// fill the hashtable for controller
				hashController[rm.operationID] = repObj;
				// Bare IPs are stored first. The remote branch appends the ports just before
				// sending.
				rm.destinationIP = splitString[0];
				rm.sourceIP = SrcAddrs[0];

				// For local targets the values are read, narrowed to the caller's selection and
				// written into repObj directly. Nothing is queued to RecvQ on this path, so the
				// caller reads repObj itself.
				if(ValidityChecker.isLocalOperation(destIP))
				{
					rm.messageType = RegEnumMsg.RETRIEVE_VALUES_REPLY;
					rm.errorMsgType = RegEnumErr.NO_ERROR;
					if(!_regEditing.getValue(keyName, ref rm))
					{
						rm.errorMsgType = RegEnumErr.RETRIEVE_REPLY_ERROR;
						// On a local read failure the method returns early, before getSelected
						// runs, so repObj is left unchanged.
						return rm.regkeyObject;
					}

					// get selected entries 
					getSelected(ref repObj, ref rm);
					// set the key object
					repObj.setkeyObj(rm.regkeyObject);

					return rm.regkeyObject;
				}

				// The values are read locally before the request is sent, as in getChildren. A
				// failed read stops the send.
				rm.messageType = RegEnumMsg.RETRIEVE_VALUES_REQUEST;
				rm.errorMsgType = RegEnumErr.NO_ERROR;
				if(_regEditing.getValue(keyName, ref rm))
				{
					rm.destinationIP += ":"+splitString[1];
					rm.sourceIP += ":"+SrcAddrs[1];
					// build a message which will be sent over the network
					_messageBuilder.buildMessage(rm);
					// initialize the message builder to the following host-port
					// and make it send the message  
					_messageBuilder.send();
				}
				else
				{
					// The failure is reported and repObj is queued so the consumer is not left
					// waiting for a reply that was never requested.
					rm.errorMsgType = RegEnumErr.RETRIEVE_REQUEST_ERROR;
					// generate a Reporting message
					ReportingMessage reportingMsg = new ReportingMessage();
					reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
					reportingMsg.setMsgType((int)(MessageType.eERROR));
					reportingMsg.setMsg(" RETRIEVE ERROR!");
					RecvQ.enQ(reportingMsg);
					// repObj is queued right after the error text, so a consumer can tell which
					// request failed.
					RecvQ.enQ(repObj);
					return rm.regkeyObject;
				}
			}
			catch(Exception)
			{
				return keyObj;
			}

			// the keyobject part of the registry message is returned
			return keyObj;
		}

		/////////////////////////////////////////////////////////
		// function definition - getSelected (private)
		/// <summary>		
		/// Purpose: Private part of match, match even for one single entry
		/// Called from getValue when value is retrieved on the local machine from userinterface
		/// This function is performed on the user side in order to narrow down the keys returned
		/// from the remote machine on a request to retrieve value
		/// The neccessary keys which are in the RepRegKeyObject are retained and others are thrown away
		/// </summary>
		///
		/// Argument:
		///   RepRegKeyObject repObj - temporarily local object for holding selected names,types and values
		///   RegistryMessage rm - message to be filled and sent to the instance on local machine
		///
		/// Postcondition: Returns a filtered object with only the selected entries of key
		/////////////////////////////////////////////////////////

		private void getSelected(ref RepRegKeyObject repObj, ref RegistryMessage rm)
		{
			// Keeps only the entries whose names appear in the caller's selected-name list. For
			// example, selected {"A","C"} against entries ["A","B","C"] leaves names [A,C] with
			// types and values at positions 0 and 2, and valueCount 2.
			try
			{
				ArrayList selectedNames = new ArrayList();
				ArrayList selectedTypes = new ArrayList();
				ArrayList selectedValues = new ArrayList();

				// With no selection list the message is left untouched, so every value is kept.
				if(repObj.getSelectedNames() != null)
				{
					// The outer loop runs over the selected names and the inner loop over the
					// entries. A name selected twice is therefore copied twice.
					for(int i=0; i < repObj.getSelectedNames().Count; i++)
					{
						for(int j=0; j < rm.regkeyObject.entryNames.Count; j++)
						{
							if(((string)repObj.getSelectedNames()[i]) == ((string)rm.regkeyObject.entryNames[j]))
							{
								// the corresponding name, type, value are copied here into keyObj
								selectedNames.Add(rm.regkeyObject.entryNames[j]);
								// Types and values are taken by the same index as the matching
								// name. The three lists must run in parallel, or an index error is
								// swallowed by the catch and rm keeps its full lists.
								selectedTypes.Add(rm.regkeyObject.entryTypes[j]);
								selectedValues.Add(rm.regkeyObject.entryValues[j]);
							}
						}
					}

					// if the lists are altered
					if(selectedNames.Count > 0)
					{
						// The lists are replaced only when at least one name matched. A selection
						// that matches nothing keeps all entries rather than leaving an empty key.
						rm.regkeyObject.entryNames = selectedNames;
						rm.regkeyObject.entryTypes = selectedTypes;
						rm.regkeyObject.entryValues = selectedValues;
						// valueCount is kept equal to the new list length so that readers of the
						// count agree with the lists.
						rm.regkeyObject.valueCount = selectedNames.Count;
					}
				}
			}
			catch(Exception)
			{
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - getValueReqReply
		/// <summary>
		/// Purpose: This function serves a value request received from a remote machine
		/// and sends the reply back
		/// </summary>
		///
		/// Argument:
		///   RegistryMessage rm - message received

		private void getValueReqReply(RegistryMessage rm)
		{
			// Runs on the remote side for RETRIEVE_VALUES_REQUEST. It mirrors getChildrenReqReply,
			// using getValue in place of getChildren.
			try
			{
				// Both addresses arrive as "ip:port". Only the bare IPs stay in the message while
				// it is checked and served.
				string[] splitString = rm.destinationIP.Split(':');
				string[] splitString1 = rm.sourceIP.Split(':');
				rm.destinationIP = splitString[0];
				rm.sourceIP = splitString1[0];
				// A bad key name still gets an error reply, so the requester's operation receives
				// an answer.
				if(rm == null || !ValidityChecker.isValidString(rm.regkeyObject.keyName))
				{
					// get caught in exception
					rm.errorMsgType = RegEnumErr.RETRIEVE_REPLY_ERROR;
					// swap the addresses
					rm.destinationIP = splitString1[0] + ":" + splitString1[1];
					rm.sourceIP = splitString[0] + ":" + splitString[1];
					// build a message which will be send over the network
					_messageBuilder.buildMessage(rm);
					// initialize the message builder to the following host-port
					// and make it send the message  
					_messageBuilder.send();
					return;
				}

				// The reply keeps the incoming operation ID, which the requester uses to find its
				// stored reply object.
				rm.messageType = RegEnumMsg.RETRIEVE_VALUES_REPLY;
				rm.errorMsgType = RegEnumErr.NO_ERROR;
				// A read failure only sets the error type. The reply goes back in both cases.
				if(!_regEditing.getValue(rm.regkeyObject.keyName, ref rm))
					rm.errorMsgType = RegEnumErr.RETRIEVE_REPLY_ERROR;

				// swap the addresses
				rm.destinationIP = splitString1[0] + ":" + splitString1[1];
				// The reply address is the requester's original "ip:port" from splitString1, and
				// the source becomes this machine's "ip:port".
				rm.sourceIP = splitString[0] + ":" + splitString[1];
			    // build a message which will be send over the network
				_messageBuilder.buildMessage(rm);
				// initialize the message builder to the following host-port
				// and make it send the message  
				_messageBuilder.send();
			}
			catch(Exception)
			{
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - getValueReply
		/// <summary>
		/// Purpose: This function handles a value reply received from a remote machine
		/// </summary>
		///
		/// Argument:
		///   RegistryMessage rm - message received

		private void getValueReply(RegistryMessage rm)
		{
			// Runs on the requester for RETRIEVE_VALUES_REPLY. Unlike the local path of getValue,
			// it does not apply getSelected, so the remote reply is delivered with all of its
			// entries.
			try
			{
				string[] splitString = rm.destinationIP.Split(':');
				string[] splitString1 = rm.sourceIP.Split(':');
				rm.destinationIP = splitString[0];
				rm.sourceIP = splitString1[0];
				RepRegKeyObject temp = new RepRegKeyObject();
				// All three entry lists must be present and the remote side must report no error,
				// or the reply is reported as an error instead of being delivered.
				if(rm == null || !ValidityChecker.isValidString(rm.regkeyObject.keyName) 
					|| rm.regkeyObject.entryNames == null 
					|| rm.regkeyObject.entryTypes == null
					|| rm.regkeyObject.entryValues == null
					|| rm.errorMsgType != RegEnumErr.NO_ERROR)
				{
					// generate a Reporting message
					ReportingMessage reportingMsg = new ReportingMessage();
					// get caught in exception
					rm.errorMsgType = RegEnumErr.RETRIEVE_REPLY_ERROR;
					// generate a Reporting message
					reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
					reportingMsg.setMsgType((int)(MessageType.eERROR));
					reportingMsg.setMsg("RETRIEVE REPLY ERROR !");
					RecvQ.enQ(reportingMsg);
					return;
				}
								
				// The reply is accepted from this point.
				rm.errorMsgType = RegEnumErr.NO_ERROR;
				// using the orignal operation ID to retrieve the hashtable IP
				temp = (RepRegKeyObject) hashController[rm.operationID];
				// Fills the object the caller passed to getValue, found by operation ID. An
				// unknown ID leads to a null here, and the exception is silently swallowed.
				temp.setkeyObj(rm.regkeyObject);
				// enqueue the registry Messsage object
				RecvQ.enQ(temp);
			}
			catch(Exception)
			{
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - match(fileName)
		/// <summary>
		/// Purpose: This function matches the entire file content with the system registry
		/// of a remote machine. The file is sent to the foreign machine along with a match
		/// request, where it is extracted and queued by the service provider of the 
		/// registry controller. Matching a file on the local machine or for a 
		/// HKEY_LOCAL_MACHINE key is not allowed.
		///
		/// Precondition: registry controller thread must be started
		/// </summary>
		///
		/// Argument:
		///   string fileName - file name with the filecontent which must be undergo the match operation
		///   string destIP - remote machine on which the match is to be performed
		///   ref RepRegKeyObject repObj - object that receives the reply
		///
		/// Returns: operation success true/false
		/////////////////////////////////////////////////////////

		public bool match(string fileName, string destIP, ref RepRegKeyObject repObj)
		{
			// Sends the file to the remote machine and then a MATCH_REQUEST naming it. True means
			// the request went out. The outcome arrives later through match1Reply as a reporting
			// message.
			try
			{
				// removing the ~REG directory
				string currDir = System.IO.Directory.GetCurrentDirectory();
				// The path is split on both separators so the last folder name can be compared.
				// Climbing out of "~REG" keeps the relative ".\~REG\" paths set in the constructor
				// from resolving one level too deep.
				string[] splitString0 = currDir.Split('\\', '/');
				if(splitString0[splitString0.Length-1] == "~REG")
					System.IO.Directory.SetCurrentDirectory("..");
				// Only the bare file name travels, for example "C:\data\~REG\key.reg" becomes
				// "key.reg". Both machines resolve it against their own working folders.
				fileName = System.IO.Path.GetFileName(fileName);
				string[] splitString = destIP.Split(':');
				string[] SrcAddrs = new string[2];
				SrcAddrs[0] = GetLocalIP();
				SrcAddrs[1] = _sourcePort;

				destIP = splitString[0];

				// destIP is checked here with isValidString, while the other match overloads use
				// isValidIP.
				if(!ValidityChecker.isValidString(fileName) || !ValidityChecker.isValidString(destIP))
					return false;

				// otherwise
				RegistryMessage rm = new RegistryMessage();
				
				// send a unique operation ID
				rm.operationID = getOpID();
				
				// fill the hashtable for controller
				hashController[rm.operationID] = repObj;
				// The IPs are stored bare here. The ports are appended after the local and
				// HKEY_LOCAL_MACHINE checks.
				rm.destinationIP = splitString[0];
				rm.sourceIP = SrcAddrs[0];
				rm.fileName = fileName;
				// get the keyname from the file name
				rm.regkeyObject.keyName = ValidityChecker.getKeyfromFileName(fileName);
				
				// The root is the text before the first backslash, so a file whose key is
				// "HKEY_LOCAL_MACHINE\SOFTWARE\X" is refused. repObj is queued after the error so
				// the consumer gets its object back.
				if(ValidityChecker.isLocalOperation(destIP)
					|| rm.regkeyObject.keyName.Split('\\')[0] == "HKEY_LOCAL_MACHINE")
				{
					// generate a Reporting message
					ReportingMessage reportingMsg = new ReportingMessage();
					reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
					reportingMsg.setMsgType((int)(MessageType.eERROR));
					reportingMsg.setMsg("MATCH OF FILE ON LOCAL MACHINE OR HKEY_LOCAL_MACHINE NOT ALLOWED");
					RecvQ.enQ(reportingMsg);
					RecvQ.enQ(repObj);

					return false;
				}

				// Only the remote path reaches this point, so the request type is fixed here.
				rm.messageType = RegEnumMsg.MATCH_REQUEST;
				rm.errorMsgType = RegEnumErr.NO_ERROR;
				// Ports are appended only after the checks above. The file transfer below is given
				// the same "ip:port" pairs.
				rm.destinationIP += ":"+splitString[1];
				rm.sourceIP += ":"+SrcAddrs[1];
				// send the file with file content on the network
				this._regFileHnd.sendFileToWire(fileName, SrcAddrs[0]+":"+SrcAddrs[1], splitString[0]+":"+splitString[1]);
				// build a message which will be sent over the network
				_messageBuilder.buildMessage(rm);
				// initialize the message builder to the following host-port
				// and make it send the message  
				_messageBuilder.send();
				
			}
			catch(Exception)
			{
				// Any failure while checking, transferring or sending gives false. Once the
				// request has been sent, the caller learns the result only through the reporting
				// queue.
				return false;
			}			

			// True here means the file transfer was started and the message was sent. It does not
			// mean the remote match succeeded.
			return true;
		}

		/////////////////////////////////////////////////////////
		// function definition - match1ReqReply
		/// <summary>
		/// Purpose: This function performs the wire level messaging protocol
		/// for a file match request received from a remote machine
		/// </summary>
		///
		/// Argument:
		///   RegistryMessage rm - message received
		/////////////////////////////////////////////////////////
		
		private void match1ReqReply(RegistryMessage rm)
		{
			// Chosen by matchRequest when the message names a valid file. Runs on the machine
			// asked to match that file against its registry.
			try
			{
				// Addresses are reduced to bare IPs while the request is checked and served. The
				// split parts are kept for building the reply.
				string[] splitString = rm.destinationIP.Split(':');
				string[] splitString1 = rm.sourceIP.Split(':');
				rm.destinationIP = splitString[0];
				rm.sourceIP = splitString1[0];

				// A request that already carries an error, or has no usable file name, is answered
				// with MATCH_REPLY_ERROR and not run.
				if(rm == null || !ValidityChecker.isValidString(rm.fileName) || rm.errorMsgType != RegEnumErr.NO_ERROR)
				{
					// get caught in exception
					rm.errorMsgType = RegEnumErr.MATCH_REPLY_ERROR;
					// swap the addresses
					rm.destinationIP = splitString1[0] + ":" + splitString1[1];
					rm.sourceIP = splitString[0] + ":" + splitString[1];
					// build a message which will be sent over the network
					_messageBuilder.buildMessage(rm);
					// initialize the message builder to the following host-port
					// and make it send the message  
					_messageBuilder.send();
					return;
				}

				// The file name is copied out before match runs, because match receives rm by ref
				// and may change it.
				string name = rm.fileName;
				rm.messageType = RegEnumMsg.MATCH_REPLY;
				rm.errorMsgType = RegEnumErr.NO_ERROR;
				// A match failure only marks the reply. The reply is still sent back below.
				if(!_regEditing.match(name, ref rm))
					rm.errorMsgType = RegEnumErr.MATCH_REPLY_ERROR;

				// swap the addresses
				rm.destinationIP = splitString1[0] + ":" + splitString1[1];
				// The addresses are swapped from the kept split parts, so the reply goes to the
				// requester's "ip:port".
				rm.sourceIP = splitString[0] + ":" + splitString[1];
				// build a message which will be sent over the network
				_messageBuilder.buildMessage(rm);
				// initialize the message builder to the following host-port
				// and make it send the message  
				_messageBuilder.send();
			}
			catch(Exception)
			{
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - match1Reply
		/// <summary>
		/// Purpose: This function handles a file match reply received from a remote machine
		/// </summary>
		///
		/// Argument:
		///   RegistryMessage rm - message received
		/////////////////////////////////////////////////////////

		private void match1Reply(RegistryMessage rm)
		{
			// Runs on the requester. The result is only reported. The RepRegKeyObject stored for
			// this operation is not filled or queued.
			try
			{
				string[] splitString = rm.destinationIP.Split(':');
				string[] splitString1 = rm.sourceIP.Split(':');
				rm.destinationIP = splitString[0];
				rm.sourceIP = splitString1[0];
				RepRegKeyObject temp = new RepRegKeyObject();
				ReportingMessage reportingMsg = new ReportingMessage();

				// An error flag from the remote side, or a missing file name, is reported as a
				// match failure.
				if(rm == null || !ValidityChecker.isValidString(rm.fileName) || rm.errorMsgType != RegEnumErr.NO_ERROR)
				{
					// get caught in exception
					rm.errorMsgType = RegEnumErr.MATCH_REPLY_ERROR;
					// generate a Reporting message
					reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
					reportingMsg.setMsgType((int)(MessageType.eERROR));
					reportingMsg.setMsg("MATCH FILE ERROR!");
					RecvQ.enQ(reportingMsg);
					return;
				}
								
				// Success is logged as an eLOG entry rather than eERROR.
				rm.errorMsgType = RegEnumErr.NO_ERROR;
				// generate a Reporting message
				reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
				reportingMsg.setMsgType((int)(MessageType.eLOG));
				reportingMsg.setMsg("MATCH File Success!");
				RecvQ.enQ(reportingMsg);
			}
			catch(Exception)
			{
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - match(RegKeyObj keyObj)
		/// <summary>
		/// Purpose: This function matches the key object with system registry
		/// First Registry Message is constructed with all its values. Then the Registry Editing
		/// class (private instance) is queried for the corresponding editing functions. MessageBuilder is 
		/// initiliazed with the messageobject and starts to marshal and communicate the object to the 
		/// destination machine. The message is sent to the foreign machine where they are extracted
		/// and queued by the service provider of the registry controller
		///
		/// Precondition: registry controller thread must be started
		/// </summary>
		///
		/// Argument:
		///   RegKeyObject keyName - key object containing names, types and values to be matched with system registry
		///   string destIP - machine on which the match is to be performed
		///   ref RepRegKeyObject repObj - object that receives the reply
		///
		/// Returns: operation success true/false
		/////////////////////////////////////////////////////////

		public bool match(RegKeyObject keyName, string destIP, ref RepRegKeyObject repObj)
		{
			// Despite its name, keyName is the whole key object to compare. Its keyName field
			// carries the registry path.
			try
			{
				string[] splitString = destIP.Split(':');
				string[] SrcAddrs = new string[2];
				SrcAddrs[0] = GetLocalIP();
				SrcAddrs[1] = _sourcePort;

				destIP = splitString[0];

				// keyName.keyName is read before the null test, so a null object throws and ends
				// in the catch with false.
				if(!ValidityChecker.isValidString(keyName.keyName) || !ValidityChecker.isValidIP(destIP)
					|| keyName == null)
					return false;

				// otherwise
				RegistryMessage rm = new RegistryMessage();
				
				// send a unique operation ID
				rm.operationID = getOpID();
				
				// fill the hashtable for controller
				hashController[rm.operationID] = repObj;
				// The IPs are stored bare. The ports are attached only in the remote branch.
				rm.destinationIP = splitString[0];
				rm.sourceIP = SrcAddrs[0];
				destIP = splitString[0];

				// For local targets the match runs at once. Success returns true without a report,
				// and failure is reported and returns false.
				if(ValidityChecker.isLocalOperation(destIP))
				{
					rm.messageType = RegEnumMsg.MATCH_REPLY;
					if(!_regEditing.match(ref keyName, ref rm))
					{
						rm.errorMsgType = RegEnumErr.MATCH_REPLY_ERROR;
						// generate a Reporting message
						ReportingMessage reportingMsg = new ReportingMessage();
						reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
						reportingMsg.setMsgType((int)(MessageType.eERROR));
						reportingMsg.setMsg("MATCH ERROR!");
						RecvQ.enQ(reportingMsg);
						return false;
					}

					return true;
				}

				rm.messageType = RegEnumMsg.MATCH_REQUEST;
				// The match is first run through the local editing object to prepare rm. A failure
				// stops the request and queues repObj back to the consumer.
				if(!_regEditing.match(ref keyName, ref rm))
				{
					rm.errorMsgType = RegEnumErr.MATCH_REQUEST_ERROR;
					// generate a Reporting message
					ReportingMessage reportingMsg = new ReportingMessage();
					reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
					reportingMsg.setMsgType((int)(MessageType.eERROR));
					reportingMsg.setMsg("MATCH ERROR!");
					RecvQ.enQ(reportingMsg);
					RecvQ.enQ(repObj);
					return false;
				}
				
				// Ports are added just before sending, which gives the receiver full "ip:port"
				// addresses to swap for its reply.
				rm.destinationIP += ":"+splitString[1];	
				rm.sourceIP += ":"+SrcAddrs[1];			
				// build a message which will be sent over the network
				_messageBuilder.buildMessage(rm);
				// initialize the message builder to the following host-port
				// and make it send the message  
				_messageBuilder.send();
			}
			catch(Exception)
			{
				// Exceptions from address lookup, splitting or sending all become false.
				return false;
			}

			return true;
		}

		/////////////////////////////////////////////////////////
		// function definition - match2ReqReply
		/// <summary>
		/// Purpose: This function performs the wire level messaging protocol
		/// for a key match request received from a remote machine
		/// </summary>
		///
		/// Argument:
		///   RegistryMessage rm - message received
		/////////////////////////////////////////////////////////
		
		private void match2ReqReply(RegistryMessage rm)
		{
			// The fallback variant in matchRequest: a whole-key match served on the remote
			// machine.
			try
			{
				// The incoming "ip:port" addresses are split and kept. The reply is later
				// addressed from these parts.
				string[] splitString = rm.destinationIP.Split(':');
				string[] splitString1 = rm.sourceIP.Split(':');
				rm.destinationIP = splitString[0];
				rm.sourceIP = splitString1[0];

				// A request without a valid key name gets an error reply and is not matched.
				if(rm == null || !ValidityChecker.isValidString(rm.regkeyObject.keyName))
				{
					// get caught in exception
					rm.errorMsgType = RegEnumErr.MATCH_REPLY_ERROR;
					// swap the addresses
					rm.destinationIP = splitString1[0] + ":" + splitString1[1];
					rm.sourceIP = splitString[0] + ":" + splitString[1];
					// build a message which will be sent over the network
					_messageBuilder.buildMessage(rm);
					// initialize the message builder to the following host-port
					// and make it send the message  
					_messageBuilder.send();
					return;
				}

				rm.messageType = RegEnumMsg.MATCH_REPLY;
				RegKeyObject keyObj = new RegKeyObject();
				// keyObj ends up referring to the message's own key object. match receives it by
				// ref together with rm.
				keyObj = rm.regkeyObject;
				rm.errorMsgType = RegEnumErr.NO_ERROR;
				if(!_regEditing.match(ref keyObj, ref rm))
				{
					// get caught in exception
					rm.errorMsgType = RegEnumErr.MATCH_REPLY_ERROR;
					// A failed match is reported on this side too, and the error reply below still
					// goes to the requester.
					rm.errorText = " Error in Match Reply ";
					// generate a Reporting message
					ReportingMessage reportingMsg = new ReportingMessage();
					reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
					reportingMsg.setMsgType((int)(MessageType.eERROR));
					reportingMsg.setMsg("MATCH ERROR!");
					RecvQ.enQ(reportingMsg);
				}

				// swap the addresses
				rm.destinationIP = splitString1[0] + ":" + splitString1[1];
				// Source and destination are swapped for the reply.
				rm.sourceIP = splitString[0] + ":" + splitString[1];
				// build a message which will be send over the network
				_messageBuilder.buildMessage(rm);
				// initialize the message builder to the following host-port
				// and make it send the message  
				_messageBuilder.send();
			}
			catch(Exception)
			{
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - match2Reply
		/// <summary>
		/// Purpose: This function handles a key match reply received from a remote machine
		/// </summary>
		///
		/// Argument:
		///   RegistryMessage rm - message received
		/////////////////////////////////////////////////////////
		
		private void match2Reply(RegistryMessage rm)
		{
			// Runs on the requester for a whole-key match reply. It only reports the outcome and
			// does not touch the stored reply object.
			try
			{
				string[] splitString = rm.destinationIP.Split(':');
				string[] splitString1 = rm.sourceIP.Split(':');
				rm.destinationIP = splitString[0];
				rm.sourceIP = splitString1[0];

				RepRegKeyObject temp = new RepRegKeyObject();

				ReportingMessage reportingMsg = new ReportingMessage();
				// A remote error flag or a missing key name is reported as a match failure.
				if(rm == null || !ValidityChecker.isValidString(rm.regkeyObject.keyName) || rm.errorMsgType != RegEnumErr.NO_ERROR)
				{
					// get caught in exception
					rm.errorMsgType = RegEnumErr.MATCH_REPLY_ERROR;
					// generate a Reporting message
					reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
					reportingMsg.setMsgType((int)(MessageType.eERROR));
					reportingMsg.setMsg("MATCH ERROR!");
					RecvQ.enQ(reportingMsg);
					return;
				}
								
				// The reply is accepted, and a success log entry follows.
				rm.errorMsgType = RegEnumErr.NO_ERROR;
				// generate a Reporting message
				reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
				reportingMsg.setMsgType((int)(MessageType.eLOG));
				reportingMsg.setMsg("MATCH Success!");
				RecvQ.enQ(reportingMsg);
			}
			catch(Exception)
			{
			}
		}
		
		/////////////////////////////////////////////////////////
		// function definition - match(entryName, entryValue)
		/// <summary>
		/// Purpose: This function matches a single value - one single entry
		/// First Registry Message is constructed with all its values. Then the Registry Editing
		/// class (private instance) is queried for the corresponding editing functions. MessageBuilder is 
		/// initiliazed with the messageobject and starts to marshal and communicate the object to the 
		/// destination machine. The message is sent to the foreign machine where they are extracted
		/// and queued by the service provider of the registry controller
		///
		/// Precondition: registry controller thread must be started
		/// </summary>
		///
		/// Argument:
		///   string entryName - EntryName which must be looked up in system registry
		///   string entryValue - Corresponding value which must be matched in system registry
		///   string destIP - machine on which the match is to be performed
		///   ref RepRegKeyObject repObj - object that receives the reply
		///
		/// Returns: operation success true/false
		/////////////////////////////////////////////////////////

		public bool match(string entryName, string entryValue, 
			string destIP, ref RepRegKeyObject repObj)
		{
			// Matches one entry name and value. Local targets are matched at once, and remote
			// targets receive a MATCH_REQUEST.
			try
			{
				string[] splitString = destIP.Split(':');
				string[] SrcAddrs = new string[2];
				SrcAddrs[0] = GetLocalIP();
				SrcAddrs[1] = _sourcePort;

				// Only the bare IP is validated and used to decide between local and remote.
				// splitString[1] is read only when sending.
				destIP = splitString[0];

				if(!ValidityChecker.isValidString(entryName) ||
					!ValidityChecker.isValidString(entryValue) ||
					!ValidityChecker.isValidIP(destIP))
					return false;

				// otherwise
				RegistryMessage rm = new RegistryMessage();
				
				// send a unique operation ID
				rm.operationID = getOpID();
				
				// fill the hashtable for controller
				hashController[rm.operationID] = repObj;
				// The IPs are stored bare. The port is appended only in the remote branch.
				rm.destinationIP = splitString[0];
				rm.sourceIP = SrcAddrs[0];
				destIP = splitString[0];

				// In the local case the result goes to the reporting queue as error or log text,
				// and the method returns without any network traffic.
				if(ValidityChecker.isLocalOperation(destIP))
				{
					rm.messageType = RegEnumMsg.MATCH_REPLY;
					// generate a Reporting message
					ReportingMessage reportingMsg = new ReportingMessage();
					reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
					// One reporting message is built with its sender set and then given a type and
					// text that depend on this result.
					if(!_regEditing.match(entryName, entryValue, ref rm))
					{
						rm.errorMsgType = RegEnumErr.MATCH_REPLY_ERROR;
						reportingMsg.setMsgType((int)(MessageType.eERROR));
						reportingMsg.setMsg("MATCH ERROR!");
						RecvQ.enQ(reportingMsg);
						return false;
					}

					// This success text is the same one match3Reply logs for a remote single-entry
					// match.
					reportingMsg.setMsgType((int)(MessageType.eLOG));
					reportingMsg.setMsg("COPY SUCESSFULLY EXECUTED!");
					RecvQ.enQ(reportingMsg);

				}
				else
				{
					// The request is prepared through the local editing object first. The message
					// is sent only when that step succeeds.
					rm.messageType = RegEnumMsg.MATCH_REQUEST;
					if(!_regEditing.match(entryName, entryValue, ref rm))
					{
						rm.errorMsgType = RegEnumErr.MATCH_REQUEST_ERROR;
						// generate a Reporting message
						ReportingMessage reportingMsg = new ReportingMessage();
						reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
						reportingMsg.setMsgType((int)(MessageType.eERROR));
						reportingMsg.setMsg("MATCH ERROR!");
						RecvQ.enQ(reportingMsg);
					}
					else
					{
						// The ports are appended here, so the receiver has full "ip:port" strings
						// for its reply.
						rm.destinationIP += ":"+splitString[1];	
						rm.sourceIP += ":"+SrcAddrs[1];			
						// build a message which will be sent over the network
						_messageBuilder.buildMessage(rm);
						// initialize the message builder to the following host-port
						// and make it send the message  
						_messageBuilder.send();
					}
				}
			}
			catch(Exception)
			{
				return false;
			}
			return true;
		}

		/////////////////////////////////////////////////////////
		// function definition - match3ReqReply
		/// <summary>
		/// Purpose: This function performs the wire level messaging protocol
		/// for a single entry match request received from a remote machine
		/// </summary>
		///
		/// Argument:
		///   RegistryMessage rm - message received
		/////////////////////////////////////////////////////////
		
		private void match3ReqReply(RegistryMessage rm)
		{
			// Chosen by matchRequest for key "root" messages that carry values. It expects exactly
			// one entry name and one entry value.
			try
			{
				string[] splitString = rm.destinationIP.Split(':');
				string[] splitString1 = rm.sourceIP.Split(':');
				rm.destinationIP = splitString[0];
				rm.sourceIP = splitString1[0];

				// Any other count is answered with an error reply. For example, two names and one
				// value is refused.
				if(rm == null || rm.regkeyObject.entryNames.Count != 1 
					|| rm.regkeyObject.entryValues.Count != 1)
				{
					// get caught in exception
					rm.errorMsgType = RegEnumErr.MATCH_REPLY_ERROR;
					// swap the addresses
					rm.destinationIP = splitString1[0] + ":" + splitString1[1];
					// The error reply goes to the requester with the addresses swapped.
					rm.sourceIP = splitString[0] + ":" + splitString[1];
					// build a message which will be sent over the network
					_messageBuilder.buildMessage(rm);
					// initialize the message builder to the following host-port
					// and make it send the message  
					_messageBuilder.send();
					return;
				}

				string[] entrName = new string[rm.regkeyObject.entryNames.Count];
				// The ArrayLists are copied into arrays so the single name and value can be passed
				// as strings. Each count is 1, as checked above.
				rm.regkeyObject.entryNames.CopyTo(entrName);
				string[] entrValue = new string[rm.regkeyObject.entryValues.Count];
				rm.regkeyObject.entryValues.CopyTo(entrValue);

				rm.messageType = RegEnumMsg.MATCH_REPLY;
				rm.errorMsgType = RegEnumErr.NO_ERROR;
				// The match outcome only sets the error type. The reply is sent in both cases.
				if(!_regEditing.match(entrName[0], entrValue[0], ref rm))
					rm.errorMsgType = RegEnumErr.MATCH_REPLY_ERROR;

				// swap the addresses
				rm.destinationIP = splitString1[0] + ":" + splitString1[1];
				// The reply's source becomes this machine's original "ip:port".
				rm.sourceIP = splitString[0] + ":" + splitString[1];
				// build a message which will be send over the network
				_messageBuilder.buildMessage(rm);
				// initialize the message builder to the following host-port
				// and make it send the message  
				_messageBuilder.send();
			}
			catch(Exception)
			{
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - match3Reply
		/// <summary>
		/// Purpose: This function handles a single entry match reply received from a remote machine
		/// </summary>
		///
		/// Argument:
		///   RegistryMessage rm - message received
		/////////////////////////////////////////////////////////
		
		private void match3Reply(RegistryMessage rm)
		{
			// Runs on the requester for a single-entry match reply and only reports the result.
			try
			{
				string[] splitString = rm.destinationIP.Split(':');
				string[] splitString1 = rm.sourceIP.Split(':');
				rm.destinationIP = splitString[0];
				rm.sourceIP = splitString1[0];
				RepRegKeyObject temp = new RepRegKeyObject();

				ReportingMessage reportingMsg = new ReportingMessage();
				// The reply must carry all three lists, a non-zero valueCount and no error flag to
				// count as a success.
				if(rm == null || rm.regkeyObject.entryNames == null 
					|| rm.regkeyObject.entryTypes == null 
					|| rm.regkeyObject.entryValues == null 
					|| rm.regkeyObject.valueCount == 0
					|| rm.errorMsgType != RegEnumErr.NO_ERROR)
				{
					// get caught in exception
					rm.errorMsgType = RegEnumErr.MATCH_REPLY_ERROR;
					// generate a Reporting message
					reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
					reportingMsg.setMsgType((int)(MessageType.eERROR));
					reportingMsg.setMsg("MATCH ERROR!");
					RecvQ.enQ(reportingMsg);
					return;
				}
								
				// Logs the same success text as the local branch of the single-entry match.
				rm.errorMsgType = RegEnumErr.NO_ERROR;
				// generate a Reporting message
				reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
				reportingMsg.setMsgType((int)(MessageType.eLOG));
				reportingMsg.setMsg("COPY SUCESSFULLY EXECUTED!");
				RecvQ.enQ(reportingMsg);
			}
			catch(Exception)
			{
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - delete
		/// <summary>
		/// Purpose: This function deletes a key
		/// Precondition: user must start the registry controller thread first
		/// Postcondition: specified key is deleted
		/// </summary>
		///
		/// Argument:
		///   string keyName - keyName to be deleted
		///
		/// Returns: operation success true/false
		/////////////////////////////////////////////////////////

		public bool delete(string keyName)
		{
			// Works on the local machine only. A fresh operation ID is used up for each call, even
			// if the delete fails.
			string SrcIP = GetLocalIP();
			string opID = getOpID();
			// The local IP and the ID go to the editing object, which decides whether the key may
			// be deleted.
			bool status = _regEditing.delete(keyName, SrcIP, opID);
			ReportingMessage reportingMsg = new ReportingMessage();
			// On failure a fixed error text is queued. The caller also gets false.
			if(!status)
			{
				// generate a Reporting message
				reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
				reportingMsg.setMsgType((int)(MessageType.eERROR));
				reportingMsg.setMsg("MATCH ERROR ---  values on local machine cannot be deleted");
				RecvQ.enQ(reportingMsg);
			}

			// Returns the editing object's result unchanged.
			return status;
		}

		/////////////////////////////////////////////////////////
		// function definition - matchR
		/// <summary>
		/// Purpose: This function matches a single entry name and value
		/// Precondition: user must start the registry controller thread first
		/// </summary>
		///
		/// Argument:
		///   string entryName  - entry name to be matched
		///   string entryValue - entry value to be matched
		///   ref RepRegKeyObject rk - out parameter to keep messages repeated for showing on UI
		///
		/// Returns: operation success true/false
		/////////////////////////////////////////////////////////
		
		public bool matchR(string entryName, string entryValue, string destip,
			ref RepRegKeyObject rk)
		{
			// Only the entry name and value reach the editing object. Any exception it throws
			// becomes false.
			try
			{
				// other side processing. questionable whether to use it or not
				return _regEditing.matchR(entryName, entryValue);
			}
			catch(Exception)
			{
				return false;
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - matchL(RemoteFile, LocalFile)
		/// <summary>
		/// Purpose: This function receives a file from a remote machine and matches
		/// it with the local system registry
		/// </summary>
		///
		/// Argument:
		///   string fileName - file to be received and matched
		///   string remoteIP - remote machine sending the file
		///
		/// Returns: operation success true/false
		/////////////////////////////////////////////////////////

		public bool matchL(string fileName, string remoteIP)
		{
			// This machine's address in "ip:port" form, as the file transfer expects.
			string localIP = GetLocalIP() +":"+ _sourcePort;
			// With the constructor's settings this gives ".\" + ".\~REG\", that is ".\.\~REG\",
			// the local backup folder.
			string filePath = _regFileHnd.pathName + _regFileHnd.backupDirectory;
			// Only the bare name is used, so a remote path such as "D:\x\key.reg" becomes
			// "key.reg".
			string newFileName = Path.GetFileName(fileName);
			// recieve a file from the wire level
			bool fileRecv = _regFileHnd.ReceiveFileFromWire(newFileName, localIP, remoteIP);
			// One reporting message is reused for whichever outcome is reported below.
			ReportingMessage reportingMsg = new ReportingMessage();
			// Nothing is matched when the file did not arrive. The failure is reported and false
			// is returned.
			if(!fileRecv)
			{
				reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
				reportingMsg.setMsgType((int)(MessageType.eERROR));
				reportingMsg.setMsg(" FILE FOR MATCH NOT RECIEVED FROM REMOTE MACHINE!");
				RecvQ.enQ(reportingMsg);
				return false;
			}

			// A message addressed from this machine to itself. It only carries the file name and
			// addresses to matchL.
			RegistryMessage rm = new RegistryMessage();
			rm.fileName = newFileName;
			rm.sourceIP = GetLocalIP();
			rm.destinationIP = GetLocalIP();
			// The match runs against the file in the backup folder computed above.
			if(!_regEditing.matchL(filePath, newFileName, ref rm))
			{
				// generate a Reporting message
				reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
				reportingMsg.setMsgType((int)(MessageType.eERROR));
				reportingMsg.setMsg("MATCH FILE REMOTE TO LOCAL ERROR");
				RecvQ.enQ(reportingMsg);
				return false;
			}

			// generate a Reporting message
			reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
			reportingMsg.setMsgType((int)(MessageType.eLOG));
			reportingMsg.setMsg("MATCH FILE REMOTE TO LOCAL SUCCESS");
			RecvQ.enQ(reportingMsg);
			
			// True only after both the transfer and the local match have succeeded.
			return true;
		}

		/////////////////////////////////////////////////////////
		// function definition - backUp
		/// <summary>
		/// Purpose: This function performs the 'backUp' process
		/// Precondition: user must start the registry controller thread first
		/// Postcondition: Registry gets backed up
		/// </summary>
		///
		/// Argument:
		///   strings keyName - keyname to be backed up
		///   destIP - destination ip to which to send the registry file.
		///
		/// Returns: operation success true/false
		/////////////////////////////////////////////////////////

		public bool backUp(string keyName, string destIP)
		{
			// destIP must be "ip:port". Only the IP part is validated here, and the port is passed
			// on inside the rebuilt address.
			string[] splitString = destIP.Split(':');
			string[] portString = new string[2];
			portString[0] = GetLocalIP();
			// extract the source port
			portString[1] = sourcePort;
			// An invalid key or IP is reported and refused before any message is built.
			if(!ValidityChecker.isValidString(keyName) || !ValidityChecker.isValidIP(splitString[0]))
			{
				SendMessageToReporting(MessageType.eERROR, "Backup Operation Failed: due to invalid key or invalid src/dest ip");
				return false;
			}

			// Backups are only made between two different machines. A local target is refused.
			if(ValidityChecker.isLocalOperation(splitString[0]))
			{
				SendMessageToReporting(MessageType.eERROR, "Backup Operation Failed: due to src ip and dest ip are same");
				return false;
			}

			// backupRequestSend reports its own errors. This catch covers anything thrown while
			// rebuilding the address, such as a destIP with no port.
			try
			{
				// initialize both the backup operation and the semantic to send the file across
				return backupRequestSend(keyName, splitString[0]+":"+splitString[1]);
			}
			catch (Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, "Backup Operation Failed: due to protected key ");
				return false;
			}
		}

		/// <summary>
		/// Every status message from this class is sent through here, tagged with the Registry
		/// sender and the given type.
		/// </summary>
		private void SendMessageToReporting(MessageType errOrSucc, string message)
		{
			// generate a Reporting message
			ReportingMessage reportingMsg = new ReportingMessage();
			reportingMsg.setMsgFrom((int)(UISENDERS.Registry));
			reportingMsg.setMsgType((int)errOrSucc);
			reportingMsg.setMsg(message);
			RecvQ.enQ(reportingMsg);
		}

		/// <summary>
		/// Purpose: This takes care of the actual backup operation and 
		/// communication with the client connection object.
		/// Precondition: passes the keyname as a registry message token
		/// Postcondition: performs the backup operation
		/// </summary>
		/// <param name="keyName"></param>
		/// <returns></returns>
		private bool backupRequestSend(string keyName, string destIP)
		{
			// Sends a BACKUP_REQUEST. The remote side makes the backup and sends the file back
			// with a BACKUP_REPLY, which backupReplyRecv handles.
			try
			{
				string[] splitString = destIP.Split(':');
				string[] portString = new string[2];
				portString[0] = GetLocalIP();
				// extract the source port
				portString[1] = sourcePort;

				// The IPs are filled in bare first, so Backup sees plain addresses.
				RegistryMessage rMsg = new RegistryMessage();
				rMsg.destinationIP = splitString[0];
				rMsg.sourceIP = GetLocalIP();
				rMsg.messageType = RegEnumMsg.BACKUP_REQUEST;
				rMsg.operationID = getOpID();
				rMsg.regkeyObject.keyName = keyName;
				// The key object also carries the target IP, which the backup object can read from
				// the message.
				rMsg.regkeyObject.destinationIP = splitString[0];
				// initializing the key in the filehandler
				bool status = _regBackup.Backup(keyName, splitString[0], ref rMsg);
				// Ports are appended only after Backup has run. Source becomes
				// "localIP:sourcePort" and destination "ip:port" from destIP.
				rMsg.sourceIP += ":" + portString[1];
				rMsg.destinationIP += ":" + splitString[1];
				// The request is sent only if Backup returned true and left no error flag in the
				// message.
				if(rMsg.errorMsgType == RegEnumErr.NO_ERROR && status != false)
				{
					// build a message which will be sent over the network
					_messageBuilder.buildMessage(rMsg);
					// initialize the message builder to the following host-port
					// and make it send the message  
					status &= _messageBuilder.send();
				}
				else
				{
					// Any preparation failure forces false, whatever status held before.
					status = false;
					SendMessageToReporting(MessageType.eERROR, "Backup Operation Failed: due error in message format ");
				}

				// The log entry means the request was sent, not that the backup is complete.
				if(status)
				{
					SendMessageToReporting(MessageType.eLOG, "Backup Request Sent ");
				}
												
				return status;
			}
			catch (Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, "Backup Operation Failed: due to some exception ");
				return false;
			}
		}

		/// <summary>
		/// Runs on the machine asked to make a backup. It backs up the key, sends the file to the
		/// requester and always sends a reply message.
		/// </summary>
		private void backupRequestRecv(string keyName, string destIP, ref RegistryMessage rMsg)
		{
			// Constant flags used with &=. Combining with goAhead leaves status unchanged, and
			// combining with dontGoAhead forces it to false.
			bool goAhead = true;
			bool dontGoAhead = false;

			try
			{
				// Both addresses arrive as "ip:port". The bare IPs are stored while Backup runs.
				string[] splitString = rMsg.destinationIP.Split(':');
				string[] splitString1 = rMsg.sourceIP.Split(':');
				rMsg.destinationIP = splitString[0];
				rMsg.regkeyObject.destinationIP = splitString[0];
				rMsg.sourceIP = splitString1[0];

				// Runs the backup here. The file name checked below is read from rMsg after this
				// call.
				bool status = _regBackup.Backup(keyName, splitString[0], ref rMsg);
				// On failure the message is turned into a BACKUP_REPLY addressed back to the
				// requester.
				if(!status)
				{
					SendMessageToReporting(MessageType.eERROR, "Backup Operation Failed: due to protected key or invalid file path ");
					// reply to the requester with the error
					rMsg.messageType = RegEnumMsg.BACKUP_REPLY;
					rMsg.destinationIP = splitString1[0];
					rMsg.sourceIP = splitString[0];
				}

				rMsg.destinationIP = rMsg.destinationIP + ":" + splitString1[1];
				rMsg.sourceIP = rMsg.sourceIP + ":" + splitString[1];

				// valid message and file name 
				if(rMsg.fileName != "" && rMsg.fileName.IndexOf("localhost") == -1)
				{
					// The backup file goes from this machine to the requester. The & operator
					// still evaluates the transfer when status is already false.
					status &= _regFileHnd.sendFileToWire(rMsg.fileName, splitString[0] + ":" + splitString[1], 
						splitString1[0] + ":" + splitString1[1]);

					// A successful transfer leaves status as it was. A failed one is reported and
					// forces false.
					if(status) status &= goAhead; else
					{
						SendMessageToReporting(MessageType.eERROR, "Backup Operation Failed: Invalid message format or invalid file path or invalid key");
						status &= dontGoAhead;
					}
				}
				else
				{
					// An empty file name, or one containing "localhost", skips the transfer and is
					// reported as a failure.
					SendMessageToReporting(MessageType.eERROR, "Backup Operation Failed: Invalid message format or invalid file path ");
					status &= dontGoAhead;
				}

				// build a message which will be sent over the network
				_messageBuilder.buildMessage(rMsg);
				// initialize the message builder to the following host-port
				// and make it send the message  
				status &= _messageBuilder.send();
				// The reply has been sent even on failure. The final status decides which report
				// is queued.
				if(!status)
				{
					SendMessageToReporting(MessageType.eERROR, "Backup Operation Failed");
				}
				else
				{
					SendMessageToReporting(MessageType.eLOG, "Backup Operation Succeeded");
				}
			}
			catch (Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, "Backup Operation Failed: due to some exception");
			}
		}

		// on a backup reply the client checks that the backup file was received from the server
		private void backupReplyRecv(string keyName, string destIP, ref RegistryMessage rMsg)
		{
			// Runs on the requester when the backup reply arrives. It confirms that the backup
			// file came in over the transfer channel.
			bool dontGoAhead = false;
			try
			{
				string[] splitString = rMsg.destinationIP.Split(':');
				string[] splitString1 = rMsg.sourceIP.Split(':');
				rMsg.destinationIP = splitString[0];
				// Here the key object is given the remote machine's IP, the source of the reply.
				// The request side set it to the destination.
				rMsg.regkeyObject.destinationIP = splitString1[0];
				rMsg.sourceIP = splitString1[0];

				// The backup object processes the reply message before the file check.
				bool status = _regBackup.Backup(keyName, splitString[0], ref rMsg);

				// The file is checked only when the backup step passed and the name is usable.
				// Names containing "localhost" are treated as invalid.
				if(rMsg.fileName != "" && rMsg.fileName.IndexOf("localhost") == -1 && status != false)
				{
					// Checks the file against the same "ip:port" pair the remote side used when
					// sending it.
					status &= _regFileHnd.ifFileReceivedFromWire(rMsg.fileName, splitString[0]+":"+splitString[1], 
						splitString1[0]+":"+splitString1[1]);
					
					// A missing file marks the message with BACKUP_REPLY_ERROR and stops without a
					// success report.
					if(!status)
					{
						rMsg.errorMsgType = RegEnumErr.BACKUP_REPLY_ERROR;
						rMsg.errorText = "Registry could receive backup file from remote machine";
						SendMessageToReporting(MessageType.eERROR, "Backup Operation Failed : due to file not sent or time out");
						return;
					}
				}
				else
				{
					// Forces failure. The error text is stored in the message and a report is
					// queued.
					status &= dontGoAhead;
					rMsg.errorMsgType = RegEnumErr.BACKUP_REPLY_ERROR;
					rMsg.errorText = "Registry could not receive backup file from remote machine";
					SendMessageToReporting(MessageType.eERROR, "Backup Operation Failed : Invalid file name in message ");
				}
				
				// Success is logged only when both the backup step and the file check passed.
				if(status)
				{
					SendMessageToReporting(MessageType.eLOG, "Backup Operation Succeeded");
				}
				
			}
			catch (Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, "Backup Operation Failed: Backup Reply receive error");
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - restoreKey
		/// <summary>
		/// Purpose: This function performs the 'restore' process
		/// Precondition: user must start the registry controller thread first
		/// Postcondition: Registry gets restored
		/// </summary>
		///
		/// Argument:
		///   strings fileName - fileName to be rertored.
		///   destIP - destination ip to which to send the registry file.
		///
		/// Returns: operation success true/false
		/////////////////////////////////////////////////////////

		public bool restoreKey(string fileName, string destIP)
		{
			// Only the bare file name travels to the remote side, so the file must be in the
			// folder the transfer code reads from.
			fileName = Path.GetFileName(fileName);
			string[] splitString = destIP.Split(':');
			string[] portString = new string[2];
			portString[0] = GetLocalIP();
			// extract the source port
			portString[1] = sourcePort;

			// An invalid file name or IP is refused before anything is sent.
			if(!ValidityChecker.isValidString(fileName) || !ValidityChecker.isValidIP(splitString[0]))
			{
				SendMessageToReporting(MessageType.eERROR, "Restore Operation Failed : due to invaild filename, or invalid src/dest ip");
				return false;
			}

			// Restores go to another machine only. A local target is refused.
			if(ValidityChecker.isLocalOperation(splitString[0]))
			{
				SendMessageToReporting(MessageType.eERROR, "Restore Operation Failed : due to same src and dest ip");
				return false;
			}
			
			try
			{
				// The address is rebuilt as "ip:port". A destIP without a port throws here and
				// ends in the catch.
				return restoreRequestSend(fileName, splitString[0]+":"+splitString[1]);
			}
			catch (Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, "Restore Operation Failed : could not be sent ");
				return false;
			}
		}

		private bool restoreRequestSend(string fileName, string destIP)
		{
			try
			{
				// All three tests read the same split of the starting folder, so at most one level
				// is climbed. This keeps the ".\"-relative folders from resolving inside a working
				// folder.
				string currDir = System.IO.Directory.GetCurrentDirectory();
				string[] splitString0 = currDir.Split('\\', '/');
				if(splitString0[splitString0.Length-1] == "~REG")
					System.IO.Directory.SetCurrentDirectory("..");
				if(splitString0[splitString0.Length-1] == "~RBK")
					System.IO.Directory.SetCurrentDirectory("..");
				if(splitString0[splitString0.Length-1] == "~RBKLOCAL")
					System.IO.Directory.SetCurrentDirectory("..");
				string[] splitString = destIP.Split(':');
				string[] portString = new string[2];
				portString[0] = GetLocalIP();
				// extract the source port
				portString[1] = sourcePort;

				// The IPs are stored bare for Restore. The ports are appended after it has run.
				RegistryMessage rMsg = new RegistryMessage();
				rMsg.destinationIP = splitString[0];
				rMsg.sourceIP = GetLocalIP();
				rMsg.messageType = RegEnumMsg.RESTORE_REQUEST;
				rMsg.operationID = getOpID();
				// The key object carries the target IP, which the backup object can read from the
				// message.
				rMsg.regkeyObject.destinationIP = splitString[0];

				// send the file to wire
				_regFileHnd.sendFileToWire(fileName, portString[0] + ":" + portString[1], 
					splitString[0] + ":" + splitString[1]);

				// prepare the restore message
				bool status = _regBackup.Restore(fileName, splitString[0], ref rMsg);
				// Source becomes "localIP:sourcePort" and destination the given "ip:port".
				rMsg.sourceIP += ":" + portString[1];
				rMsg.destinationIP += ":" + splitString[1];
				// The request goes out only if Restore succeeded without an error flag. The file
				// transfer above has already been started either way.
				if(rMsg.errorMsgType == RegEnumErr.NO_ERROR && status != false)
				{
					// build a message which will be sent over the network
					_messageBuilder.buildMessage(rMsg);
					// initialize the message builder to the following host-port
					// and make it send the message  
					status &= _messageBuilder.send();
				}
				else
				{
					status = false;
					SendMessageToReporting(MessageType.eERROR, "Restore Operation Failed : due to invalid message");
				}

				// The log entry means the request was sent. The remote result arrives in
				// restoreReplyRecv.
				if(status)
				{
					SendMessageToReporting(MessageType.eLOG, "Restore Operation Sent");
				}

				return status;
			}
			catch (Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, "Restore Operation Failed: due to some exception");
				return false;
			}
		}

		/// <summary>
		/// Runs on the machine asked to restore. It checks that the file arrived, restores it,
		/// replies, and then deletes the received file.
		/// </summary>
		private void restoreRequestRecv(string fileName, string destIP, ref RegistryMessage rMsg)
		{
			try
			{
				// The incoming "ip:port" strings are split and stored as bare IPs while the file
				// check and Restore run.
				string[] splitString = rMsg.destinationIP.Split(':');
				string[] splitString1 = rMsg.sourceIP.Split(':');
				rMsg.regkeyObject.destinationIP = splitString[0];
				rMsg.destinationIP = splitString[0];
				rMsg.sourceIP = splitString1[0];

				// check that the file was received from the wire
				bool status = _regFileHnd.ifFileReceivedFromWire(fileName, splitString[0]+":"+splitString[1], splitString1[0]+":"+splitString1[1]);

				// The & operator still runs Restore when the file check failed, so a missing file
				// does not stop the attempt.
				status &= _regBackup.Restore(fileName, splitString[0], ref rMsg);
				if(!status) SendMessageToReporting(MessageType.eERROR, "Restore Operation Failed : due to invalid path/file or invalid message");
	
				// The ports are appended by position, destination with the requester's port and
				// source with this machine's port. Restore may have changed the bare IPs before
				// this.
				rMsg.destinationIP = rMsg.destinationIP + ":" + splitString1[1];
				rMsg.sourceIP = rMsg.sourceIP + ":" + splitString[1];
				// build a message which will be sent over the network
				_messageBuilder.buildMessage(rMsg);
				// initialize the message builder to the following host-port
				// and make it send the message  
				status &= _messageBuilder.send();
				
				// The received file is deleted after the reply is sent, whatever the outcome so
				// far. A failed delete also turns the final result to failure.
				status &= _regFileHnd.deleteFile(fileName);
				// One report sums up the check, the restore, the send and the delete.
				if(!status)
				{
					SendMessageToReporting(MessageType.eERROR, "Restore Operation Failed : could not be replied");
				}
				else
				{
					SendMessageToReporting(MessageType.eLOG, "Restore Operation Succeeded");
				}
			}
			catch (Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, "Restore Operation Failed: due to some exception");
			}
		}

		/// <summary>
		/// Runs on the requester when the restore reply arrives. The result comes only from the
		/// backup object's handling of the reply.
		/// </summary>
		private void restoreReplyRecv(string fileName, string destIP, ref RegistryMessage rMsg)
		{
			try
			{
				string[] splitString = rMsg.destinationIP.Split(':');
				string[] splitString1 = rMsg.sourceIP.Split(':');
				// The key object gets the replying machine's IP, and the message addresses become
				// bare IPs.
				rMsg.regkeyObject.destinationIP = splitString1[0];
				rMsg.destinationIP = splitString[0];
				rMsg.sourceIP = splitString1[0];

				// Success or failure is decided by Restore and goes to the reporting queue.
				// Nothing is returned.
				if(!_regBackup.Restore(fileName, splitString[0], ref rMsg)) SendMessageToReporting(MessageType.eERROR, "Restore Operation Failed : received error reply");
				else SendMessageToReporting(MessageType.eLOG, "Restore Operation Succeeded");
			}
			catch (Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, "Restore Operation Failed : due to some exception");
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - saveStartupRegistry
		/// <summary>
		/// Purpose: This function performs the 'saveStartupRegistry' process
		/// Precondition: user must start the registry controller thread first
		/// Postcondition: Startup registry state is saved
		/// </summary>
		///
		/// Argument: None.
		///
		/// Returns: operation success true/false
		/////////////////////////////////////////////////////////

		public bool saveStartupRegistry()
		{
			try
			{
				// Delegates the save to the rollback object and reports the result either way.
				bool success = _regRollback.SaveStartupRegistry();
				if(!success) SendMessageToReporting(MessageType.eERROR, " Save Startup Registry Failed ");
				else SendMessageToReporting(MessageType.eLOG, " Save Startup Registry Succeeded");
				return success;
			}
			catch (Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, "Save Startup Registry Failed : due to some exception");
				return false;
			}
		}

		// rollback to startup state
		public bool rollbackToStartupState()
		{
			try
			{
				// Delegates to the rollback object. The outcome is both reported and returned.
				bool success = _regRollback.RollBackToStartupRegistry();
				if(!success) SendMessageToReporting(MessageType.eERROR, " Rollback to Startup State failed ");
				else SendMessageToReporting(MessageType.eLOG, " Rollback to Startup State Succeeded");
				return success;
			}
			catch(Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, " Rollback to Startup Failed : due to some exception");
				return false;
			}
		}

		// do only the local rollback
		private bool localrollBack(string keyName, string destIP)
		{
			// Rolls a key back on this machine only, with no network messages.
			try
			{
				// Same single-level climb out of "~REG", "~RBK" or "~RBKLOCAL" as
				// restoreRequestSend, so the relative rollback folders resolve correctly.
				string currDir = System.IO.Directory.GetCurrentDirectory();
				string[] splitString0 = currDir.Split('\\', '/');

				if(splitString0[splitString0.Length-1] == "~REG")
					System.IO.Directory.SetCurrentDirectory("..");
				if(splitString0[splitString0.Length-1] == "~RBK")
					System.IO.Directory.SetCurrentDirectory("..");
				if(splitString0[splitString0.Length-1] == "~RBKLOCAL")
					System.IO.Directory.SetCurrentDirectory("..");
				string[] splitString = destIP.Split(':');
				string[] portString = new string[2];
				portString[0] = GetLocalIP();
				// extract the source port
				portString[1] = sourcePort;
				// destIP is checked even though only the local machine is used. An invalid IP
				// refuses the rollback.
				if(!ValidityChecker.isValidString(keyName) || !ValidityChecker.isValidIP(splitString[0]))
				{
					SendMessageToReporting(MessageType.eERROR, "Rollback Operation Failed: due to invalid msg or key or src ip");
					return false;
				}

				// Each local rollback uses up a fresh operation ID.
				if(!_regRollback.localrollBack(keyName, getOpID()))
				{
					SendMessageToReporting(MessageType.eERROR, "Rollback Operation Failed : due to invalid key or protected key");
					return false;
				}

				SendMessageToReporting(MessageType.eLOG, "Rollback Operation Succeeded");
				return true;
			}
			catch (Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, "Rollback Operation Failed: due to some exception");
				return false;
			}
		}

		// rollback a key on the local or a remote machine
		public bool rollBack(string keyName, string destIP)
		{
			// destIP is "ip:port". Its IP part decides between the local and the remote path.
			string[] splitString = destIP.Split(':');
			string[] portString = new string[2];
			portString[0] = GetLocalIP();
			// extract the source port
			portString[1] = sourcePort;

			// A target IP equal to this host's single address goes to localrollBack, which does
			// its own checks. If GetLocalIP returns "", only an empty target IP would match.
			if(splitString[0] == portString[0])
				return localrollBack(keyName, destIP);

			if(!ValidityChecker.isValidString(keyName) || !ValidityChecker.isValidIP(splitString[0]))
			{
				SendMessageToReporting(MessageType.eERROR, "Rollback Operation Failed: due to invalid msg or key or src/dest ip");
				return false;
			}

			// Other forms of a local address that the test above did not catch are refused here.
			if(ValidityChecker.isLocalOperation(splitString[0]))
			{
				SendMessageToReporting(MessageType.eERROR, "Rollback Operation Failed: due to same src/dest ip");
				return false;
			}

			// The address is rebuilt with its port. A destIP without ':' throws and is reported by
			// the catch.
			try
			{
				// send the rollback request to the remote machine
				return rollbackRequestSend(keyName, splitString[0]+":"+splitString[1]);
			}
			catch (Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, "Rollback Operation Failed: due to some exception");
				return false;
			}
		}
  
		private bool rollbackRequestSend(string keyName, string destIP)
		{
			try
			{
				// The IPs are filled in bare for Rollback. The ports are appended after it has
				// run.
				string[] splitString = destIP.Split(':');
				string[] portString = new string[2];
				portString[0] = GetLocalIP();
				// extract the source port
				portString[1] = sourcePort;

				RegistryMessage rMsg = new RegistryMessage();
				rMsg.destinationIP = splitString[0];
				rMsg.sourceIP = GetLocalIP();
				rMsg.messageType = RegEnumMsg.ROLLBACK_REQUEST;
				rMsg.operationID = getOpID();
				rMsg.regkeyObject.keyName = keyName;
				rMsg.regkeyObject.destinationIP = splitString[0];
				// initializing the key in the filehandler
				bool status = _regRollback.Rollback(keyName, splitString[0], ref rMsg);
				// Source becomes "localIP:sourcePort" and destination the given "ip:port".
				rMsg.sourceIP += ":" + portString[1];
				rMsg.destinationIP += ":" + splitString[1];

				// The request is sent only when Rollback succeeded and left no error flag.
				if(rMsg.errorMsgType == RegEnumErr.NO_ERROR && status != false)
				{
					// build a message which will be sent over the network
					_messageBuilder.buildMessage(rMsg);
					// initialize the message builder to the following host-port
					// and make it send the message  
					status &= _messageBuilder.send();
				}
				else
				{
					status = false;
					SendMessageToReporting(MessageType.eERROR, "Rollback Operation Failed : due to protected key");
				}

				// Success is logged as soon as the request is sent. The remote outcome is reported
				// later by rollbackReplyRecv.
				if(status)
					SendMessageToReporting(MessageType.eLOG, "Rollback Operation Succeeded");
				return status;
			}
			catch (Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, "Rollback Operation Failed : due to some exception");
				return false;
			}
		}

		/// <summary>
		/// Runs on the machine asked to roll back. It always sends a reply, with any failure
		/// recorded in the message by Rollback.
		/// </summary>
		private void rollbackRequestRecv(string keyName, string destIP, ref RegistryMessage rMsg)
		{
			try
			{
				// Both "ip:port" strings are split. Rollback sees bare IPs.
				string[] splitString = rMsg.destinationIP.Split(':');
				string[] splitString1 = rMsg.sourceIP.Split(':');
				rMsg.regkeyObject.destinationIP = splitString[0];
				rMsg.destinationIP = splitString[0];
				rMsg.sourceIP = splitString1[0];

				// The rollback is performed here. Its result is combined below with the result of
				// the send.
				bool status = _regRollback.Rollback(keyName, splitString[0], ref rMsg);

				if(!status) 
				{
					SendMessageToReporting(MessageType.eERROR, "Rollback Operation Failed : due to invalid key or protected key");
				}

				// The ports are appended by position, giving the destination the requester's port
				// and the source this machine's port.
				rMsg.destinationIP = rMsg.destinationIP + ":" + splitString1[1];
				rMsg.sourceIP = rMsg.sourceIP + ":" + splitString[1];
				// build a message which will be sent over the network
				_messageBuilder.buildMessage(rMsg);
				// initialize the message builder to the following host-port
				// and make it send the message  
				status &= _messageBuilder.send();
				// The final report covers both the rollback and the send.
				if(!status)
				{
					SendMessageToReporting(MessageType.eERROR, "Rollback Operation Failed : due to invalid key or protected key");
				}
				else
					SendMessageToReporting(MessageType.eLOG, "Rollback Operation Succeeded");
			}
			catch (Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, "Rollback Operation Failed : due to some exception");
			}
		}

		/// <summary>
		/// Runs on the requester. The rollback object processes the reply and its result is only
		/// reported.
		/// </summary>
		private void rollbackReplyRecv(string keyName, string destIP, ref RegistryMessage rMsg)
		{
			try
			{
				// The addresses are reduced to bare IPs, and the key object gets the replying
				// machine's IP.
				string[] splitString = rMsg.destinationIP.Split(':');
				string[] splitString1 = rMsg.sourceIP.Split(':');
				rMsg.destinationIP = splitString[0];
				rMsg.regkeyObject.destinationIP = splitString1[0];
				rMsg.sourceIP = splitString1[0];

				if(!_regRollback.Rollback(keyName, splitString[0], ref rMsg)) SendMessageToReporting(MessageType.eERROR, "Rollback Operation Failed: error reply");
				else SendMessageToReporting(MessageType.eLOG, "Rollback Operation Succeeded");
			}
			catch (Exception e)
			{
				System.Console.WriteLine("\n {0}", e.Message);
				SendMessageToReporting(MessageType.eERROR, "Rollback Operation Failed: due to some exception");
			}
		}

		/////////////////////////////////////////////////////////
		// function definition - GetLocalIP
		/// <summary>
		/// Purpose: This function gets the local ip address
		/// Precondition: None
		/// Postcondition: returns the current host ip address, or an empty string
		/// if the host does not have exactly one address
		/// </summary>
		///
		/// Argument:
		///
		/// Returns: string that represents the local ip
		/////////////////////////////////////////////////////////

		private string GetLocalIP()
		{
			// pn various occassions exception occurs here
			string hostName = Dns.GetHostName();
			// Resolves the local host name to its address list. A lookup failure throws to the
			// caller.
			IPHostEntry ipEntry = Dns.GetHostByName(hostName);
					
			IPAddress[] addr = ipEntry.AddressList;

			// Only a host with exactly one address gets a usable result. With none or several, ""
			// comes back and callers build addresses such as ":7070".
			if(addr.Length != 1)
				return "";

			return addr[0].ToString();
		}

		/////////////////////////////////////////////////////////
		// functions for forming error information
		// 
		private void formErrorMessage(ref RegistryMessage rMsg, string errText)
		{
			// Only the two backup message types are mapped to error types. Any other message keeps
			// its existing errorMsgType and just gets the text.
			rMsg.errorText = errText;
			if(rMsg.messageType == RegEnumMsg.BACKUP_REQUEST)
				rMsg.errorMsgType = RegEnumErr.BACKUP_REQUEST_ERROR;
			else if(rMsg.messageType == RegEnumMsg.BACKUP_REPLY)
				rMsg.errorMsgType = RegEnumErr.BACKUP_REPLY_ERROR;
		}

		/// <summary>
		/// Joins addresses, type, operation ID, error details, key name and file name into one line
		/// of text.
		/// </summary>
		private string formErrorString(ref RegistryMessage rmsg)
		{
			string temp = "";
			temp = " SrcIP = " + rmsg.sourceIP + 
				" DestIP = " + rmsg.destinationIP +
				" MsgType = " + rmsg.messageType.ToString() + 
				" Operation No. = " + rmsg.operationID +
				" ErrorType = " + rmsg.errorMsgType + 
				" ErrorMsg = " + rmsg.errorText +
				" KeyName = " + rmsg.regkeyObject.keyName +
				" [FileName = " + rmsg.fileName + "] .. end";
			return temp;
		}

		/// <summary>
		/// The order of the tests decides the variant. A valid file name wins first. Next, a key
		/// named "root" that carries values is a single-entry match. Anything else is a whole-key
		/// match.
		/// </summary>
		private void matchRequest(RegistryMessage rm)
		{
			// the request can be a file match request - also key name will be root
			if(ValidityChecker.isValidFileName(rm.fileName, rm.regkeyObject.keyName))
				match1ReqReply(rm);
			// the request can be a local copy operation
			else if((rm.regkeyObject.valueCount != 0) && (rm.regkeyObject.entryNames != null) && (rm.regkeyObject.keyName == "root"))
				match3ReqReply(rm);
			// the request is a key match operation
			else
				match2ReqReply(rm);
		}

		/// <summary>
		/// Uses the same tests in the same order as matchRequest, so a reply is handled by the
		/// variant that served its request.
		/// </summary>
		private void matchReply(RegistryMessage rm)
		{
			// the reply can be a file match request - also key name will be root
			if(ValidityChecker.isValidFileName(rm.fileName, rm.regkeyObject.keyName))
				match1Reply(rm);
			// the reply can be a local copy operation
			else if((rm.regkeyObject.valueCount != 0) && (rm.regkeyObject.entryNames != null) && (rm.regkeyObject.keyName == "root"))
				match3Reply(rm);
			// the reply is a key match operation
			else
				match2Reply(rm);
		}
	}
}
