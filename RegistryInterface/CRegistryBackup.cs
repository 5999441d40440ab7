using System;
using Microsoft.Win32;
using System.Collections;
using System.Net;

namespace RegistryInterface
{
	/// <summary>
	/// This is the class which implements the backup/restore of registry in local machine.
	/// </summary>
	public class CRegistryBackup
	{

		private string					_keyName			;
		private string					_IP					;
		private string					_backupDirectory	;
		private CRegistryFileHandler	_fileHandler		;
		private hive					_hive				;
		private RegistryMessage			_Msg				;
		private Hashtable				_msgTable			;
		private CRegistryRollback		_rollBack			;

		/// <summary>
		/// A property that stores and returns the keyname in backup/restore messages
		/// </summary>
		public string keyName{get{return _keyName;}
							 // Any value that fails the check falls back to HKEY_LOCAL_MACHINE and
							 // is never stored as given.
							 set{if(!ValidityChecker.isValidString(value))
									 _keyName = "HKEY_LOCAL_MACHINE";
								 else
									 _keyName = value;}
		}
		/// <summary>
		/// A property to store and return the IP of local machine that is used in backup/restore messages
		/// </summary>
		public string IP{get{return _IP;}
						 // An IP that fails the check falls back to "localhost".
						 set{if(!ValidityChecker.isValidIP(value))
								_IP = "localhost";
							 else
								_IP = value;}
		}
		/// <summary>
		/// A property to store and return the directory of the backup directory where backups are stored
		/// </summary>
		public string backupDirectory{get{return _backupDirectory;}
									  set{if(!ValidityChecker.isValidString(value))
											_backupDirectory = ".\\~REG\\";
									      else
											_backupDirectory = value;}
		}
		
		/// <summary>
		/// Constructor for CRegistryBackup class.
		/// </summary>
		/// <param name="fileHandler">File handler used to locate and delete backup files</param>
		/// <param name="rollback">Rollback object used to save rollback information before a restore</param>
		public CRegistryBackup(CRegistryFileHandler fileHandler, CRegistryRollback rollback)
		{
			// The two handlers are used without a null check, so callers must pass real instances.
			_fileHandler		= fileHandler;
			_rollBack			= rollback;
			_hive				= new hive();
			_msgTable			= new Hashtable();
			// The default path is relative and is appended to the file handler's pathName when
			// backup files are built.
			_backupDirectory	= ".\\~REG\\";
		}

		/// <summary>
		/// This method takes keyName and IP, that sent the message requesting a backup
		/// and carries out the backup operation of a key with its subkeys and its values.
		/// This takes a regMsg as ref parameter from which fileName is got , which should
		/// be used for restoring and backing up key
		/// </summary>
		/// <param name="keyName">Key name, whose value needs to be backed/restored</param>
		/// <param name="IP">IP of the machine which received request to backup/restore</param>
		/// <param name="regMsg">A RegistryMessage that needs to be precessed</param>
		/// <returns>Returns false, if there is any problem in communication or application</returns>
		public bool Backup(string keyName, string IP, ref RegistryMessage regMsg)
		{
			// The fields are overwritten on every call, so a single instance handles only one
			// message at a time; _msgTable is the only state kept between calls.
			_keyName	= keyName;
			_IP			= IP;
			_Msg		= regMsg;

			// Check the validity of keyName and message
			if(!CheckValidity()) 
				return false;
			// Process the message. Backup or send the request to different machine.
			if(!ProcessMessage())
				return false;
			// This is the normal termination point
			return true;
		}

		public bool Restore(string fileName, string IP, ref RegistryMessage regMsg)
		{
			// The key is recovered from the "~"-separated file name, and a malformed name yields
			// "", which CheckValidity then rejects.
			_keyName		= getKeyfromFileName(fileName);
			_IP				= IP;
			_Msg			= regMsg;
			_Msg.fileName	= fileName;
			// The key taken from the file name is written into the message so that the keyName
			// equality checks in the validators pass.
			_Msg.regkeyObject.keyName = _keyName;

			// Check the validity of keyName and message
			if(!CheckValidity()) 
				return false;
			// Process the message. Backup or send the request to different machine.
			if(!ProcessMessage())
				return false;
			// This is the normal termination point
			return true ;

		}

		/// <summary>
		/// Always returns false so a caller can clear the state and fail in one statement.
		/// </summary>
		private bool ClearAllState()
		{
			_keyName		= "";
			_IP				= "";
			_msgTable.Clear();
			return false;
		}
		
		/// <summary>
		/// This method formulates an error message with appropriate informatin to send back to client.
		/// </summary>
		/// <param name="rMsg">A RegistryMessage with all information about the request, response</param>
		/// <param name="errText">Details of error, which will be sent to client</param>

		private void formErrorMessage(ref RegistryMessage rMsg,string errText)
		{
			rMsg.errorText = errText;
			// A message type that is not listed keeps its previous errorMsgType, and only
			// errorText is set.
			if(rMsg.messageType == RegEnumMsg.BACKUP_REQUEST)
				rMsg.errorMsgType = RegEnumErr.BACKUP_REQUEST_ERROR;
			else if(rMsg.messageType == RegEnumMsg.BACKUP_REPLY)
				rMsg.errorMsgType = RegEnumErr.BACKUP_REPLY_ERROR;
			else if(rMsg.messageType == RegEnumMsg.RESTORE_REQUEST)
				rMsg.errorMsgType = RegEnumErr.RESTORE_REQUEST_ERROR;
			else if(rMsg.messageType == RegEnumMsg.RESTORE_REPLY)
				rMsg.errorMsgType = RegEnumErr.RESTORE_REPLY_ERROR;
		}


		/// <summary>
		/// This method checks for the validity of parameters used by CRegistry object.
		/// This method returns false, if there is any error in source and destination machine's
		/// IP, if there is not keyName, if source and destination are same, if the message is not proper one
		/// </summary>
		/// <returns>returns true, if the parameters are proper</returns>

		private bool CheckValidity()
		{

			// we check for all validity types. If needed, more validity tests can be carried out

			// Check for source and destination IP validity
			if(!ValidityChecker.isValidIP(_IP)	||
				!ValidityChecker.isValidIP(_Msg.sourceIP)	|| 
				!ValidityChecker.isValidIP(_Msg.destinationIP)	){
				string errMsg = "Either Invalid source or destination IP in Backup/restore";
				formErrorMessage(ref _Msg, errMsg);
				return false;
			}
			// Check for source and destination IP validity
			if(_Msg.sourceIP	== _Msg.destinationIP	){
				string errMsg = "source or destination IP are same in backup/restore , what's this";
				formErrorMessage(ref _Msg, errMsg);

				return false;
			}
			// Check for keyName
			if(_keyName		 == ""){
				string errMsg = "Key Name is empty ";
				formErrorMessage(ref _Msg, errMsg);

				return false;
			}
						// Message validity check
			if(!CheckMessageValidity()){
				string errMsg = "CheckMessageValidity returns false in backup/restore";
				formErrorMessage(ref _Msg, errMsg);
				return false;
			}
			

			return true;
		}

		// CheckMessageValidity
		/// <summary>
		/// This method checks for the valdity of message in the CRegistry.
		/// This method returns true, if messageType is of BKPREQ or BKPREPLY with proper errorMessageType, operationID
		/// This also checks for if that keyName is present or not in the system
		/// </summary>
		/// <returns>returns true, if the parameters are proper</returns>
		private bool CheckMessageValidity()
		{

			bool retValue	= false;
			// Get the IP of local machine
			string localIP	= GetLocalIP();

			switch(_Msg.messageType)
			{
			
				// The role comes from comparing the local IP with the message ends: destination
				// means this machine services the request, and source means it sends it.
				case RegEnumMsg.BACKUP_REQUEST:				// Backup request send to Registry module
			
					// Check if it is sent from this machine
					if(localIP==_Msg.destinationIP)
						// Check if it is a valid request for service . Not for sending to other machine.
						retValue = IsValidBackupRequestToService();
					else if(localIP==_Msg.sourceIP)
						// Check if it is a valid backup request for sending it to other machine.
						retValue = IsValidBackupRequestToSend();
					else // Both source and destination are not machine and local machine is not used to test like scenarios.
						retValue = false;
					break;
				case RegEnumMsg.BACKUP_REPLY:
					// Check if it is received or sent at same destination. BackupReply will always 
					// be initiated from this machine. It can never be formed as a fresh message.
					// It has to be a replying one
					if(localIP==_Msg.destinationIP)
						retValue = IsValidBackupReplyToService();
					else if(localIP==_Msg.sourceIP)
						retValue = true;
					else // Both source and destination are not machine and local machine is not used to test like scenarios.
						retValue = false;
					break;
				case RegEnumMsg.RESTORE_REQUEST:
					// Check if it is received at service or sent from Service
					// Because RestoreRequest can be sent either from or to Registry Module
					if(localIP==_Msg.destinationIP)
						retValue = IsValidRestoreRequestToService();
					else if(localIP==_Msg.sourceIP)
						retValue = IsValidRestoreRequestToSend();
					else // Both source and destination are not machine and local machine is not used to test like scenarios.
						retValue = false;
					break;
				case RegEnumMsg.RESTORE_REPLY:
					// Check if it is received here or sent from Registry Module. RestoreReply can never
					// be sent to start a fresh restore. It will always be a reply to a restore
					// request . That is why, Registry sends RestoreReply message only to Service.
					// There is no need to send it to other machine . So Registry Module never sends
					// RestoreReply message to other machine.
					if(localIP==_Msg.destinationIP)
						retValue = IsValidRestoreReplyToService();
					else if(localIP==_Msg.sourceIP)
						retValue = true;
					else // Both source and destination are not machine and local machine is not used to test like scenarios.
						retValue = false;
					break;
				default:
					retValue = false;
					break;
			}
			
			if(!retValue)
				return retValue;
			

			return true;
		}

		// IsValidBackupRequestToSend

		/// <summary>
		/// This method checks whether backup Request is proper or not if it is to be sent to different machine.
		/// Parameter check will be done in this function. But validity of keyname is carried out only in Service mode
		/// to where the request was sent.
		/// </summary>
		/// <returns>Returns false, is message to send the request has improper parameters.</returns>

		private bool IsValidBackupRequestToSend()
		{
			// Check if request is a backup request
			if(_Msg.messageType!=RegEnumMsg.BACKUP_REQUEST)
				return false;
			// Check if this machine is the source machine for this message
			if(GetLocalIP()!=_Msg.sourceIP)
				return false;
			// All tests are success in this mode, this machine is the source for this 
			// message and it is a backup request, but it is not to be serviced in this mode.
			return true;
		}

		// IsValidBackupRequestToService

		/// <summary>
		/// This method checks whether backup Request is proper or not if it is to be serviced by Service .
		/// Parameter check, keyName validity will be done in this function.
		/// </summary>
		/// <returns>Returns false, is message to service the request has improper parameters.</returns>

		private bool IsValidBackupRequestToService()
		{
			
			string localIP	= GetLocalIP();	// Get the IP of local machine

			if(_Msg.messageType!=RegEnumMsg.BACKUP_REQUEST)
				return false;
			if(localIP!=_Msg.destinationIP)
				return false;
			// The request has to carry an operation ID, which later matches the reply to its
			// request in _msgTable.
			if(_Msg.operationID	==""	|| _Msg.operationID ==null)
				return false;
			if(_Msg.regkeyObject.keyName!=_keyName)
				return false;

			// For a backup, the key must exist on this machine before anything is written.
			_hive.hiveKey	= _keyName;
			if(!_hive.IsKeyValid())
				return false;
			return true;

		}

		// IsValidBackupReplyToService

		/// <summary>
		/// This method checks whether backup Reply is proper or not if it is to be serviced by Service .
		/// Parameter check, keyName validity will be done in this function.
		/// </summary>
		/// <returns>Returns false, is message to service the request has improper parameters.</returns>

		private bool IsValidBackupReplyToService()
		{
			string localIP	= GetLocalIP();	// Get the IP of local machine

			if(_Msg.messageType!=RegEnumMsg.BACKUP_REPLY)
				return false;
			if(localIP!=_Msg.destinationIP)
				return false;
			if(_Msg.operationID	==""	|| _Msg.operationID ==null)
				return false;
			// A reply is accepted only for an operation ID that this instance recorded when it
			// sent the request.
			if(!_msgTable.ContainsKey(_Msg.operationID))
				return false;
			if(_Msg.regkeyObject.keyName!=_keyName)
				return false;
			if(_Msg.fileName =="" || _Msg.fileName == null)
				return false;
			return true;
		}

		// IsValidRestoreRequestToSend

		/// <summary>
		/// This method checks whether restore Request is proper or not if it is to be sent to different machine.
		/// Parameter check will be done in this function. But validity of keyname is carried out only in Service mode
		/// to where the request was sent.
		/// </summary>
		/// <returns>Returns false, is message to send the request has improper parameters.</returns>

		private bool IsValidRestoreRequestToSend()
		{
		
			string localIP	= GetLocalIP();	// Get the IP of local machine

			if(_Msg.messageType!=RegEnumMsg.RESTORE_REQUEST)
				return false;
			if(localIP!=_Msg.sourceIP)
				return false;
			return true;
		}

		// IsValidRestoreRequestToService

		/// <summary>
		/// This method checks whether restore Request is proper or not if it is to be serviced by Service .
		/// Parameter check, keyName validity, fileName validity will be done in this function.
		/// </summary>
		/// <returns>Returns false, is message to service the request has improper parameters.</returns>

		private bool IsValidRestoreRequestToService()
		{
			string localIP	= GetLocalIP();	// Get the IP of local machine

			if(_Msg.messageType!=RegEnumMsg.RESTORE_REQUEST)
				return false;
			if(localIP!=_Msg.destinationIP)
				return false;
			// Only an empty operation ID is rejected here; a null ID gets through this check.
			if(_Msg.operationID		==	"")
				return false;
			if(_Msg.regkeyObject.keyName!=_keyName)
				return false;
			if(_Msg.fileName			==		"")
				return false;
			return true;
		}

		// IsValidRestoreReplyToService

		/// <summary>
		/// This method checks whether backup Reply is proper or not if it is to be serviced by Service .
		/// Parameter check, keyName validity will be done in this function.
		/// </summary>
		/// <returns>Returns false, is message to service the request has improper parameters.</returns>

		private bool IsValidRestoreReplyToService()
		{
			string localIP	= GetLocalIP();	// Get the IP of local machine

			if(_Msg.messageType!=RegEnumMsg.RESTORE_REPLY)
				return false;
			if(localIP!=_Msg.destinationIP)
				return false;
			if(_Msg.operationID		==	"")
				return false;
			if(!_msgTable.ContainsKey(_Msg.operationID))
				return false;
			if(_Msg.regkeyObject.keyName!=_keyName)
				return false;
			if(_Msg.fileName			==		"")
				return false;
			return true;

		}

		// GetLocalIP

		/// <summary>
		/// This method gets the IP of local machine.
		/// It returns the address only when the host has exactly one address.
		/// </summary>
		/// <returns>Returns IP of machine as string or "" on error.</returns>

		private string GetLocalIP()
		{
			IPHostEntry host;
			string hostString	= Dns.GetHostName();
			host = Dns.GetHostByName(hostString);
			IPAddress[] addresses = host.AddressList;
			// A host with several addresses, or none, gives "", so no message IP matches it and
			// the message falls into the "neither end" branch.
			if(addresses.Length == 1)
				return addresses[0].ToString();
			else
				return "";
		}

		// ProcessMessage

		/// <summary>
		/// This method calls the actual Backup or restore funtionality of registry
		/// Actual backup, restore functionalities are enclosed in different functions.
		/// </summary>
		/// <returns>Returns true , if message is formatted and returned with error message</returns>

		private bool ProcessMessage()
		{
			bool retValue				= false;

			// Get the IP of localMachine
			string localIP				= GetLocalIP();

			switch(_Msg.messageType)
			{
				case RegEnumMsg.BACKUP_REQUEST:
					if(localIP==_Msg.destinationIP)
						retValue = BackupRequestService();
					else if(localIP==_Msg.sourceIP)
						retValue = BackupRequestSend();
					else
						retValue = false;
					break;
				case RegEnumMsg.BACKUP_REPLY:
					if(localIP		==	_Msg.destinationIP)
						retValue = BackupReplyService();
					else 
						retValue = false;
					break;
				case RegEnumMsg.RESTORE_REQUEST:
					if(localIP==_Msg.destinationIP)
						retValue = RestoreRequestService();
					else if(localIP==_Msg.sourceIP)
						retValue = RestoreRequestSend();
					else 
						retValue = false;
					break;
				case RegEnumMsg.RESTORE_REPLY:
					if(localIP		==	_Msg.destinationIP)
						retValue = RestoreReplyService();
					else 
						retValue = false;
					break;
				default:
					retValue = false;
					break;
			}

			if(retValue == false)
				return retValue;	// Processing has gone bad

			retValue = true;		// Everything has gone well
			return retValue;
		}


		// BackupRequestSend

		/// <summary>
		/// This actually sends the backup message to backup module. Parameter checks are 
		/// done in another machine. This returns true, is there is no error.
		/// This function puts the _Msg in local hash table so that reply message can be checked
		/// for its originality.
		/// </summary>
		/// <returns></returns>

		private bool BackupRequestSend()
		{
			if(_Msg.errorMsgType==RegEnumErr.NO_ERROR && _Msg.errorText=="")
			{
				// Put all the message data in messageTable. We can use this messageTable
				// later to check for validity of reply message for a particular request

				_Msg.regkeyObject.destinationIP	= _Msg.destinationIP;
				_Msg.regkeyObject.keyName		= _keyName;
				// This assignment has no effect; the operation ID is kept exactly as received.
				_Msg.operationID				= _Msg.operationID;
				_Msg.errorMsgType				= RegEnumErr.NO_ERROR;
				_Msg.errorText					= "";

				// Add the message to Hash table
				_msgTable[_Msg.operationID] = _Msg;
				return true;
			}
			else
			{
				_Msg.errorMsgType	= RegEnumErr.BACKUP_REQUEST_ERROR;
				_Msg.errorText		= "Communication could not send request through to destination";

				// Removing a missing key is a no-op on Hashtable, so this line is harmless when
				// nothing was added.
				_msgTable.Remove(_Msg.operationID);

				return false;
			}
		}

		// BackupRequestService

		/// <summary>
		/// This functon will service the backup request. It will first check valdity of 
		/// keyname and other parameters. If everything is okay, it will call backupreply
		/// to send the reply to requesting module.
		/// </summary>
		/// <returns></returns>

		private bool BackupRequestService()
		{

			// Source and destination are swapped first, so the reply goes back to the requester
			// and the file name built below starts with this machine's IP.
			string tempIP			= _Msg.destinationIP;
			_Msg.destinationIP		= _Msg.sourceIP;
			_Msg.sourceIP			= tempIP;

			if(_Msg.errorMsgType==RegEnumErr.NO_ERROR && _Msg.errorText=="")
			{
				tempIP					= _Msg.sourceIP+"~"+_keyName+"~"+_Msg.destinationIP+"~"+_Msg.operationID+".reg";
				_hive.hiveKey			= _keyName;
				// Any old file for the same name is deleted first, so the save never collides with
				// an existing file.
				_fileHandler.deleteFile(tempIP,_keyName);

				// Write the file to the backup directory under the file handler's path
				if(_hive.writeHiveToFile(_fileHandler.pathName + _backupDirectory + tempIP,_keyName))
				{
					_Msg.errorMsgType		= RegEnumErr.NO_ERROR;
					_Msg.errorText			= "";

					// Call Service Reply Message, since it needs to be sent back to module that requested for backup.
					BackupReplySend();
					return true;
				}
				else
				{	
					_Msg.errorMsgType		= RegEnumErr.BACKUP_REPLY_ERROR;
					_Msg.errorText			= "Key given in destination machine could not be backed up";
					
					// Call Service Reply Message, since it needs to be sent back to module that requested for backup.
					BackupReplySend();
					return false;
				}
			}
			else
			{
				_Msg.errorMsgType	= RegEnumErr.BACKUP_REPLY_ERROR;
				_Msg.errorText		= "Registry Module did not receive backup request in proper format";
				
				// Call Service Reply Message, since it needs to be sent back to module that requested for backup.
				BackupReplySend();
				return false;
			}	
		}


		// BackupReplySend

		/// <summary>
		/// This method should be used by Backup module service when it wants to send the
		/// response back to requesting module. This just sets the fileName in _Msg for that
		/// requesting module.
		/// </summary>
		/// <returns></returns>

		private bool BackupReplySend()
		{

			_Msg.messageType		= RegEnumMsg.BACKUP_REPLY;

			if(_Msg.errorMsgType==RegEnumErr.NO_ERROR && _Msg.errorText=="")
			{
				_Msg.regkeyObject.keyName		= _keyName;
				_Msg.operationID				= _Msg.operationID;
				string fileName					= _Msg.sourceIP+"~"+_keyName+"~"+_Msg.destinationIP+"~"+_Msg.operationID+".reg";
				// The reply carries the name with "=" in place of the key's backslashes, which is
				// the name writeHiveToFile actually produced.
				_Msg.fileName		= ValidityChecker.changeFilenameWE(fileName,_keyName);

				return true;
			}
			else
			{
				_Msg.errorMsgType	= RegEnumErr.BACKUP_REPLY_ERROR;

				if(_Msg.errorText == "")
					_Msg.errorText	= "Registry could not reply to backup request due to unknown reason";

				return false;
			}
		}

		// BackupReplyService

		/// <summary>
		/// This function checks the validity of BackupReply Message. Check for whether
		/// it was a response to a query sent earlier. This returns true if there is no error in message.
		/// </summary>
		/// <returns></returns>

		private bool BackupReplyService()
		{

			// Modify source and destination IP of RegistryMessage as a result of received
			// backupReply message

			string tempIP			= _Msg.destinationIP;
			_Msg.destinationIP		= _Msg.sourceIP;
			_Msg.sourceIP			= tempIP;


			// Retrive messageID of this message in message Hash table. This shold return
			// the previous backup message info.

			RegistryMessage tempMsg		;
			// The pending entry is removed before the error fields are checked, so a failed reply
			// still ends that operation.
			if(_msgTable.Contains(_Msg.operationID))
			{
				tempMsg					= (RegistryMessage)(_msgTable[_Msg.operationID]);
				_msgTable.Remove(_Msg.operationID);
			}
			else
			{
				return false;
			}

			if(_Msg.errorMsgType==RegEnumErr.NO_ERROR && _Msg.errorText=="")
			{

				// Let the service in Registry module to retrive the fileName
				string tempfilename	= _Msg.fileName;
				
				return true;
			}
			else
				return false;
		}


		// RestoreRequestSend

		/// <summary>
		/// This function is to send restorereqest message to other Registry Module.
		/// If the send operation goes fine, then this will return true. This also checks for
		/// fileName correctness to be restored.
		/// </summary>
		/// <returns></returns>

		private bool RestoreRequestSend()
		{

			if(_Msg.errorMsgType==RegEnumErr.NO_ERROR && _Msg.errorText=="")
			{
				// Put all the message data in messageTable. We can use this messageTable
				// later to check for validity of reply message for a particular request

				_Msg.regkeyObject.destinationIP	= _Msg.destinationIP;
				_Msg.regkeyObject.keyName		= _keyName;
				_Msg.operationID				= _Msg.operationID;
				_Msg.errorMsgType				= RegEnumErr.NO_ERROR;
				_Msg.errorText					= "";

				// Add the message to Hash table
				_msgTable[_Msg.operationID] = _Msg;
				if(!isValidFileName(_Msg.fileName,_keyName))
				{
					_Msg.errorMsgType	= RegEnumErr.RESTORE_REQUEST_ERROR;
					_Msg.errorText		= "File Name given to restore this key is invalid or not present in .\\REG dir";
					_msgTable.Remove(_Msg.operationID);
					return false;
				}
				return true;
			}
			else
			{
				_Msg.errorMsgType	= RegEnumErr.RESTORE_REQUEST_ERROR;
				_Msg.errorText		= "Communication could not send request through to destination";

				_msgTable.Remove(_Msg.operationID);

				return false;
			}
		}

		// RestoreRequestService

		/// <summary>
		/// This funtion services restore request from other module by 
		/// referring to other function to actually restore the key and values and also
		/// to call a restore reply send function to send reply back to module that requested 
		/// for restore.
		/// </summary>
		/// <returns></returns>

		private bool RestoreRequestService()
		{
			string tempIP			= _Msg.destinationIP;
			_Msg.destinationIP		= _Msg.sourceIP;
			_Msg.sourceIP			= tempIP;

			if(_Msg.errorMsgType==RegEnumErr.NO_ERROR && _Msg.errorText=="")
			{

				// Check if the fileName given is of proper format and valid
				string fileName	= _Msg.fileName;

				// This condition will be always false, since it has been already checked
				// in requesting registry module. But, it is added just to avoid
				// any mishap
				if(!isValidFileName(fileName,_Msg.regkeyObject.keyName))
				{
					_Msg.errorMsgType	= RegEnumErr.RESTORE_REPLY_ERROR;
					_Msg.errorText		= "FileName Received from remote machine is invalid for this key or not received in .\\~REG\\ dir";
				
					RestoreReplySend();
					return false;
				}
				else
				{

					// Before restoring, first save the values and subkeys of this particular key and values.
					// This will be used in future for rolling back the restore.
					// This creates with a File Name with keyname and source and destination IP and operationid 

					string rbkFile;
					// Rollback data must be saved before the restore; if it cannot be saved, the
					// restore is refused so the current key is never overwritten without a way
					// back.
					rbkFile	=  _Msg.sourceIP	+ "~" + _keyName + "~" + _Msg.destinationIP + "~" +_Msg.operationID + ".rbk";

					if(!_rollBack.SaveRollbackInfo(rbkFile,_keyName))
					{
						_Msg.errorMsgType	= RegEnumErr.RESTORE_REPLY_ERROR;
						_Msg.errorText		= "Restore could not be done as rollback file could not be created for that key";
				
						RestoreReplySend();
						return false;
					}

					_hive.hiveKey		= _keyName;

					// Original .reg file will be renamed with a new filename with all '\' replaced
					// with '='. That includes all prefixes also.

					if(_hive.loadHiveFromFile(_fileHandler.pathName + _backupDirectory + System.IO.Path.GetFileName(fileName),_keyName))
					{
						// All values and subkey were successfully restored to remote machine registry
						_Msg.errorMsgType		= RegEnumErr.NO_ERROR;
						_Msg.errorText			= "";

						// Call Service Reply Message, since it needs to be sent back to module that requested for restore
						RestoreReplySend();
						return true;
					}
					else
					{	
						_Msg.errorMsgType		= RegEnumErr.RESTORE_REPLY_ERROR;
						_Msg.errorText			= "Key given in destination machine could not be restored";

						// Call Service Reply Message, since it needs to be sent back to module that requested for restore
						RestoreReplySend();
						return false;
					}
				}
			}
			else
			{
				_Msg.errorMsgType	= RegEnumErr.RESTORE_REPLY_ERROR;
				_Msg.errorText		= "Registry Module did not receive restore request in proper format";
				
				// Call Service Reply Message, since it needs to be sent back to module that requested for restore
				RestoreReplySend();
				return false;
			}	
		}

		// RestoreReplySend

		/// <summary>
		/// This method should be used by Restore module service when it wants to send the
		/// response back to requesting module. It deletes the temporary restore file
		/// when exactly one such file is found.
		/// </summary>
		/// <returns></returns>

		private bool RestoreReplySend()
		{
			_Msg.messageType		= RegEnumMsg.RESTORE_REPLY;

			if(_Msg.errorMsgType==RegEnumErr.NO_ERROR && _Msg.errorText=="")
			{
				// Let Temp fileName remain as it is in Registry module , so that it can be
				// reused to delete the file in service module of Registry module

				_Msg.regkeyObject.keyName		= _keyName;
				_Msg.operationID				= _Msg.operationID;
				_Msg.fileName					= _Msg.fileName;
				_Msg.fileContent				= "";

				string restoreFileName			= System.IO.Path.GetFileName(_Msg.fileName);

				// The temporary file is deleted only when exactly one match is found, so an
				// ambiguous search deletes nothing and still reports success.
				if(_fileHandler.searchFiles(restoreFileName).Count == 1)
				{
					if(!_fileHandler.deleteFile(restoreFileName))
					{
						_Msg.errorMsgType	= RegEnumErr.RESTORE_REPLY_ERROR;
						_Msg.errorText		= "Registry could not delete temporary restore file in remote machine";
						return false;
					}
				}
				return true;
			}
			else
			{
				_Msg.errorMsgType	= RegEnumErr.RESTORE_REPLY_ERROR;

				if(_Msg.errorText == "")
					_Msg.errorText	= "Registry could not reply to restore request due to unknown reason";
				return false;
			}

		}

		// RestoreReplyService

		/// <summary>
		/// This functn checks for the proper arrival of restore reply request.
		/// It checks that the reply answers an earlier request and that the fileName
		/// matches the one sent. On everything going fine, this will return true.
		/// </summary>
		/// <returns></returns>

		private bool RestoreReplyService()
		{

			// Modify source and destination IP of RegistryMessage as a result of received
			// restoreReply message

			string tempIP			= _Msg.destinationIP;
			_Msg.destinationIP		= _Msg.sourceIP;
			_Msg.sourceIP			= tempIP;


			// Retrive messageID of this message in message Hash table. This shold return
			// the previous restore message info.

			RegistryMessage tempMsg		= null;
			if(_msgTable.Contains(_Msg.operationID))
			{
				tempMsg					= (RegistryMessage)(_msgTable[_Msg.operationID]);
				_msgTable.Remove(_Msg.operationID);
			}
			else
			{
				return false;
			}

			if(_Msg.errorMsgType==RegEnumErr.NO_ERROR && _Msg.errorText=="")
			{

				string fileName				= _Msg.fileName;
				// The reply must name the same file as the request that was stored; otherwise it
				// is rejected, even though the pending entry has already been removed.
				if(fileName!=tempMsg.fileName)
					return false;
				
				return true;
			}
			else
				return false;
		}



		/////////////////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// This method checks the validity of a filename before it is used by Backup or restore.
		/// This function checks whether fileName is proper name and it is in the proper format
		/// and also checks keyname and fileName compatibility.
		/// This will return true, if everything goes fine.
		/// </summary>
		/// <param name="fileName">FileName , which will be checked for its validity </param>
		/// <returns></returns>

		private bool isValidFileName(string fileName, string keyName)
		{
			fileName					= System.IO.Path.GetFileName(fileName);
			// The "=" separators are turned back into backslashes, and the restored name must then
			// contain the key.
			string changedFileName		= changeFilenameWB(fileName,keyName);
			
			if(!ValidityChecker.isValidFileName(changedFileName))
				return false;

			if(changedFileName.IndexOf(keyName,0) == -1)
				return false;
			return true;
		}

		/// <summary>
		/// This method gets the keyname from the given fileName, that is, reverse of changeFilenameWE.
		/// </summary>
		/// <param name="fileName">File name from where keyName is retrieved</param>
		/// <returns></returns>

		private string getKeyfromFileName(string fileName)
		{
			string retValue		= "";
			string[] strings	= fileName.Split('~');
			// A valid name has exactly four "~"-separated parts; any other count gives "".
			if(strings.Length!=4)
				return retValue;

			int preIndex 	= fileName.IndexOf("~",0);
			if(preIndex==-1)
				return retValue;
			int postIndex	= fileName.IndexOf("~",preIndex+1);
			if(postIndex==-1)
				return retValue;

			if(fileName.Split('~').Length > 1)
				retValue		= fileName.Split('~')[1];

			// The second part holds the key with "=" separators, so "HKLM=SW=App" becomes
			// "HKLM\SW\App".
			string[] subKeyStrings	= retValue.Split('=');

			retValue		= "";
			foreach(string s in subKeyStrings)
				retValue	= retValue  + s + "\\";

			if(retValue.Length>0)
				retValue		= retValue.Remove(retValue.Length-1,1);
		
			return retValue;
		}


		/// <summary>
		/// This reverses changeFilenameWE on the bare file name: the "="-joined key part is written
		/// back with backslashes.
		/// </summary>
		public string changeFilenameWB(string fileName, string hiveKey)
		{
			try
			{
				fileName = System.IO.Path.GetFileName(fileName);
				string oldString = "";
				if(fileName.Split('~').Length > 1)
					oldString = fileName.Split('~')[1];

				string[] subKeyStrings	= oldString.Split('=');
				int numberOfSubKeys		= subKeyStrings.Length;
				// With no "=" in the key part there is nothing to restore, and the name is
				// returned unchanged.
				if(numberOfSubKeys ==1)
					return fileName;
			
				string newKeyString = "";
			
				foreach(string str in subKeyStrings)
					newKeyString = newKeyString + str  + "\\";

				newKeyString= newKeyString.Remove(newKeyString.Length-1,1);

				// The position is found by the root name, and then hiveKey.Length characters are
				// replaced; the encoded key part has the same length as hiveKey only when it is
				// that key with "=" in place of "\".
				int index = fileName.IndexOf(hiveKey.Split('\\')[0]);
				int length = index  + hiveKey.Length;
				fileName = fileName.Remove(index,hiveKey.Length);
				
                        fileName = fileName.Insert(index,newKeyString);
				return fileName;
			}
			catch(Exception e)
			{
				Console.WriteLine("\n {0}",e.Message);
				// An out-of-range Remove or a null argument ends up here and gives "", which the
				// file-name check then rejects.
				return "";
			}
		}
	}
}
