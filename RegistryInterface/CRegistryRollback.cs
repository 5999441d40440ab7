/*
 * Rolls registry keys back to saved snapshot files (.rbk), named src~key~dst~operationID.rbk,
 * either for one key on request between two machines, for a key saved on this machine only, or for
 * the five root hives saved at startup. Rollback copies its arguments into shared fields,
 * validates the message against this machine's address, then dispatches on message type and on
 * whether this machine is the source or the destination. The source records an outgoing request in
 * _msgTable, keyed by operation ID. The destination finds the single matching snapshot, renames it
 * to a temp name, saves the current key under the operation ID, loads the snapshot and turns the
 * message into a reply; the reply removes the source's table entry. _keyName, _IP and _Msg are
 * overwritten by each call, so one call's values stay visible to the next.
 */
using System;
using System.IO;
using System.Collections;
using System.Net;

namespace RegistryInterface
{
	public class CRegistryRollback
	{
		/// <summary>
		/// Key the current operation works on; Rollback and localrollBack assign the field
		/// directly, bypassing the setter's fallback, and validation compares it with the message's
		/// key name.
		/// </summary>
		private string _keyName;
		/// <summary>
		/// Set by Rollback and only checked for being a valid IP in CheckValidity.
		/// </summary>
		private string _IP;

		/// <summary>
		/// Appended to _fileHandler.pathName; holds request-driven snapshots and the startup
		/// snapshots.
		/// </summary>
		private string _rollbackDirectory;
		/// <summary>
		/// Appended to _fileHandler.pathName; holds snapshots used only by localrollBack and
		/// SaveLocalRollbackInfo.
		/// </summary>
		private string _localrollbackDirectory;
		
		public string keyName
		{
			get
			{
				return _keyName;
			}
			set
			{
				// An invalid value falls back to HKEY_LOCAL_MACHINE instead of being rejected.
				if( !ValidityChecker.isValidString( value ) )
					_keyName = "HKEY_LOCAL_MACHINE";
				else
					_keyName = value;
			}
		}


		public string IP
		{
			get
			{
				return _IP;
			}

			set
			{
				// An invalid value falls back to localhost instead of being rejected.
				if( !ValidityChecker.isValidIP( value ) )
					_IP = "localhost";
				else
					_IP = value;
			}
		}


		public string localrollbackDirectory
		{
			get
			{
				return _localrollbackDirectory;
			}
			set
			{
				// An invalid value falls back to the same relative default the constructor sets.
				if( !ValidityChecker.isValidString( value ) )
					_localrollbackDirectory = ".\\~RBKLOCAL\\" ;
				else
					_localrollbackDirectory = value;
			}
		}

		public string rollbackDirectory
		{
			get
			{
				return _rollbackDirectory;
			}
			set
			{
				if( !ValidityChecker.isValidString( value ) )
					_rollbackDirectory = ".\\~RBK\\" ;
				else
					_rollbackDirectory = value;
			}
		}

		/// <summary>
		/// Supplies pathName, search, delete and rename for all snapshot files.
		/// </summary>
		private CRegistryFileHandler _fileHandler;
		/// <summary>
		/// Does every registry read and write; hiveKey is set before each use so it works on the
		/// current key.
		/// </summary>
		private hive _hive;
		/// <summary>
		/// Message being handled; validation and processing read it, and error details are written
		/// into it.
		/// </summary>
		private RegistryMessage _Msg;
		/// <summary>
		/// Outstanding requests sent from this machine, operation ID to request message, kept until
		/// the matching reply arrives.
		/// </summary>
		private Hashtable _msgTable;

		
		/// <summary>
		/// Defaults here match the fallbacks of the directory setters.
		/// </summary>
		public CRegistryRollback(CRegistryFileHandler fileHandler)
		{
			_fileHandler=fileHandler;
			_hive=new hive();
			_msgTable = new Hashtable();
			_rollbackDirectory = @".\~RBK\" ;
			_localrollbackDirectory = @".\~RBKLOCAL\" ;
		}

		/// <summary>
		/// Validation runs first so processing never sees a malformed message; on failure the error
		/// type and text are written into _Msg.
		/// </summary>
		public bool Rollback( string keyName, string IP, ref RegistryMessage regMsg )
		{

			_keyName	=	keyName;
			_IP			=	IP;
			_Msg		=	regMsg;
			
			if( !CheckValidity() )
				return false;			
			if(	!ProcessMessage() )
				return false;			
			return true;
		}

		/// <summary>
		/// Resets the key and IP and forgets every outstanding request; the result is always false.
		/// </summary>
		private bool ClearAllState()
		{
			_keyName = "";
			_IP = "";
			_msgTable.Clear();
			return false;
		}
		
		//find if message is properly formed
		//if source IP then find if destination IP is sensible and if there is sensible operation under progress
		//if destination IP then find if m/c message came in right order and above that source IP is right
		private bool CheckValidity()
		{
			
			// The IP given to Rollback and both ends of the message must all pass isValidIP.
			if( ( !ValidityChecker.isValidIP( _IP ) ) || ( !ValidityChecker.isValidIP( _Msg.sourceIP ) ) || ( !ValidityChecker.isValidIP( _Msg.destinationIP ) ) )
			{
				string errText = "Either Invalid source or destination IP in rollback";
				formErrorMessage( ref _Msg, errText );
				return false;
			}
			
			// A request addressed to its own sender is rejected.
			if( _Msg.sourceIP == _Msg.destinationIP )
			{
				string errText = "source or destination IP are same in rollback , what's this";
				formErrorMessage( ref _Msg, errText );
				return false;
			}
			
			if( !CheckMessageValidity() )
			{
				string errText = "CheckMessageValidity returns false in rollback";
				formErrorMessage( ref _Msg, errText );
				return false;
			}
			
			return true;
		}

		private bool CheckMessageValidity()
		{
			bool result = false;
			// GetLocalIP returns an empty string unless the host has exactly one address, so on a
			// multi-address host neither message IP is expected to match.
			string localIP = this.GetLocalIP();
			
			switch( _Msg.messageType )
			{
				// This machine's role is chosen by which end of the message equals its address;
				// the destination test comes first.
				case RegEnumMsg.ROLLBACK_REQUEST:
					
					if( localIP == _Msg.destinationIP )
						result = this.IsValidRollbackRequestToService();
					
					else if( localIP == _Msg.sourceIP )
						result = this.IsValidRollbackRequestToSend();
					
					else
						result = false;
					
					break;
				
				case RegEnumMsg.ROLLBACK_REPLY:

					
					if( localIP == _Msg.destinationIP )
						result = this.IsValidRollbackReplyToService();
					
					else if( localIP == _Msg.sourceIP )
						result = true;
					
					else
						result = false;
					break;
				
				default:
					result = false;
					break;

			}
			
			if( !result )
				return result;
			
			return true;
		}

		private bool IsValidRollbackRequestToSend()
		{
			
			// Repeats the dispatch checks so the method holds on its own.
			if( _Msg.messageType != RegEnumMsg.ROLLBACK_REQUEST )
				return false;

			string localIP = GetLocalIP();

			if( localIP != _Msg.sourceIP )
				return false;
			
			return true;		
			
		}

		private bool IsValidRollbackRequestToService()
		{
			
			string localIP = GetLocalIP();
			
			// Set before IsKeyValid so the check applies to the requested key.
			_hive.hiveKey = _keyName;
			
			if( _Msg.messageType != RegEnumMsg.ROLLBACK_REQUEST )
				return false;
			
			if( localIP != _Msg.destinationIP)
				return false;
			
			// The operation ID becomes part of a file name, so an empty ID or one holding path
			// characters is refused; the null test is needed because HasInvalidFileNameChars
			// returns false for null.
			if(	_Msg.operationID == "" || _Msg.operationID == null )
				return false;

			if( HasInvalidFileNameChars( _Msg.operationID ) )
				return false;

			// The key named in the message must equal the key passed to Rollback.
			if( _Msg.regkeyObject.keyName != _keyName )
				return false;
			
			if( !_hive.IsKeyValid() )
				return false;		
			
			return true;		
		}

		private static bool HasInvalidFileNameChars( string part )
		{
			// True if any character is invalid in a file name, e.g. "a\b" gives true and "42"
			// gives false; null gives false.
			return part != null && part.IndexOfAny( Path.GetInvalidFileNameChars() ) >= 0;
		}

		private bool IsValidRollbackReplyToService()
		{
			
			string localIP = GetLocalIP();
			
			if( _Msg.messageType != RegEnumMsg.ROLLBACK_REPLY )
				return false;
			
			if( localIP != _Msg.destinationIP)
				return false;
			
			if(	_Msg.operationID == "" || _Msg.operationID == null )
				return false;
			
			// A reply is only accepted for an operation this machine recorded as sent.
			if( !_msgTable.ContainsKey( _Msg.operationID ) )
				return false;
			
			
			if( _Msg.regkeyObject.keyName != _keyName )
				return false;
			
			return true;		
		}

		
		private string GetLocalIP()
		{
			
			string hostname = Dns.GetHostName();
			
			IPHostEntry iPHost = Dns.GetHostByName( hostname );
			
			IPAddress[] addresses = iPHost.AddressList ;
			
			// With zero or several addresses an empty string is returned rather than choosing one.
			if( addresses.Length != 1)
				return "";
			
			return addresses[0].ToString();
		}


		#region Save n Restore Startup
		/// <summary>
		/// Every existing Startup~*.rbk is deleted first; a failed delete returns false before any
		/// hive is written.
		/// </summary>
		public bool SaveStartupRegistry()
		{
			
			//delete any existing .rbk files first
			string searchFilename = "Startup~*.rbk";
			
			ArrayList existingFiles = _fileHandler.searchFiles( searchFilename );
			
			foreach( string fileName in existingFiles )
			{
				if ( !_fileHandler.deleteFile( fileName ) )
					return false;
			}

			bool output = true;
			
			searchFilename = "Startup~HKEY_CLASSES_ROOT.rbk";
			// Because of &=, all five hives are attempted even after a failure, and the result is
			// true only if every write succeeded; @_rollbackDirectory is the same identifier as
			// _rollbackDirectory.
			output &= this._hive.writeHiveToFile( _fileHandler.pathName + @_rollbackDirectory + searchFilename, "HKEY_CLASSES_ROOT" );

			searchFilename = "Startup~HKEY_CURRENT_USER.rbk";
			output &= this._hive.writeHiveToFile( _fileHandler.pathName + @_rollbackDirectory + searchFilename, "HKEY_CURRENT_USER" );
			
			searchFilename = "Startup~HKEY_LOCAL_MACHINE.rbk";
			output &= this._hive.writeHiveToFile( _fileHandler.pathName + @_rollbackDirectory + searchFilename, "HKEY_LOCAL_MACHINE" );

			searchFilename = "Startup~HKEY_USERS.rbk";
			output &= this._hive.writeHiveToFile( _fileHandler.pathName + @_rollbackDirectory + searchFilename, "HKEY_USERS" );


			searchFilename = "Startup~HKEY_CURRENT_CONFIG.rbk";
			output &= this._hive.writeHiveToFile( _fileHandler.pathName + @_rollbackDirectory + searchFilename, "HKEY_CURRENT_CONFIG" );

			return output;
			
		}

		public bool RollBackToStartupRegistry()
		{
			string searchFilename = "Startup~*.rbk";
			ArrayList existingFiles = this._fileHandler.searchFiles( searchFilename );
			
			// Exactly five startup files must exist, as SaveStartupRegistry writes; only the count
			// is checked, not the names.
			if ( existingFiles.Count != 5 )
				return false;

			bool output = true;

			searchFilename = "Startup~HKEY_CLASSES_ROOT.rbk";
			// Each hive is loaded even if an earlier one failed; the result is true only if all
			// five loaded.
			output &= _hive.loadHiveFromFile( _fileHandler.pathName + @_rollbackDirectory + searchFilename ,  "HKEY_CLASSES_ROOT" );
			
			searchFilename = "Startup~HKEY_CURRENT_USER.rbk";
			output &= _hive.loadHiveFromFile( _fileHandler.pathName + @_rollbackDirectory + searchFilename ,  "HKEY_CURRENT_USER" );
			
			searchFilename = "Startup~HKEY_LOCAL_MACHINE.rbk";
			output &= _hive.loadHiveFromFile( _fileHandler.pathName + @_rollbackDirectory + searchFilename , "HKEY_LOCAL_MACHINE" );

			searchFilename = "Startup~HKEY_USERS.rbk";
			output &= _hive.loadHiveFromFile( _fileHandler.pathName + @_rollbackDirectory + searchFilename , "HKEY_USERS" );


			searchFilename = "Startup~HKEY_CURRENT_CONFIG.rbk";
			output &= _hive.loadHiveFromFile( _fileHandler.pathName + @_rollbackDirectory + searchFilename ,  "HKEY_CURRENT_CONFIG" );

	
			return output;
		}
		 
		#endregion
		

		//handles any message coming from here
		private bool ProcessMessage()
		{
			bool result = false;
			string localIP = this.GetLocalIP();
			
			// Same dispatch as CheckMessageValidity, except that a reply is only acted on at its
			// destination.
			switch( _Msg.messageType )
			{
				case RegEnumMsg.ROLLBACK_REQUEST:
					
					if( localIP == _Msg.destinationIP )
						result = this.RollbackRequestService();
					
					else if( localIP == _Msg.sourceIP )
						result = this.RollbackRequestSend();
					
					else 
						result = false;
					
					break;
				
				case RegEnumMsg.ROLLBACK_REPLY:
					
					if( localIP == _Msg.destinationIP )
						result = this.RollbackReplyService();
						
					else
						result = false;
					
					break;
				
				default:
					result = false;
					break;
			}
			
			if( !result )
				return result;
			
			result = true;
			return result;

		}

		//Send a rollback broadcast to all IPs along with the keyname
		//if m/c is the source one of the rollbacked key
		private bool RollbackRequestSend()
		{
			// The request is recorded only while the message carries no error; a later request
			// with the same operation ID replaces the earlier entry.
			if( _Msg.errorMsgType == RegEnumErr.NO_ERROR && _Msg.errorText == "" )
			{
				_Msg.regkeyObject.destinationIP = _Msg.destinationIP;
				_Msg.regkeyObject.keyName = _keyName;
				_Msg.operationID = _Msg.operationID;
				_Msg.errorMsgType = RegEnumErr.NO_ERROR;
				_Msg.errorText = "";
				_msgTable[ _Msg.operationID ] = _Msg;
				return true;
			}
			else
			{
				_Msg.errorMsgType = RegEnumErr.ROLLBACK_REQUEST_ERROR;
				_Msg.errorText = "Communication could not send request through to destination";
				// A failed send drops any entry for this operation so no reply will be matched to
				// it.
				_msgTable.Remove( _Msg.operationID ); 
				return false;
			}
		}
		
		


		//use local rollback file to rollback if it exists
		public bool localrollBack(string keyName, string opid)
		{
			try
			{
				// The operation ID becomes part of the new snapshot's file name.
				if( HasInvalidFileNameChars( opid ) )
					return false;

				string tkey="";
				// Backslashes cannot appear in file names, so key parts are joined with '='; e.g.
				// HKEY_USERS\A\B gives HKEY_USERS=A=B, and a key without a backslash stays
				// unchanged.
				string[] keyParts=keyName.Split(new Char[] {'\\'});
				tkey="";
				for (int i = 0; i < keyParts.Length - 1; i++)
				{
					tkey = tkey + keyParts[i] + "=";
				}

				tkey = tkey + keyParts[keyParts.Length-1];
				//tkey is string which represents keyname as ASCII characters separated by '='
				string searchPathF = this.GetLocalIP() + "~" + tkey + "~" + this.GetLocalIP() + "~*.rbk";
				string[] filenames = Directory.GetFiles(this._fileHandler.pathName + this.localrollbackDirectory,searchPathF);
				//string[] filenames contains all the local RBK files in format ? ~ KEYNAME ~ DESTIP
				if(filenames.Length != 1)
				{
					return false;
				}
				if( !ValidityChecker.isValidFileName( Path.GetFileName( filenames[0] )) )
				{
					return false;
				}
	
				string searchName = Path.GetFileName(filenames[0]);
				string[] statuspart = searchName.Split('~');
				//statuspart should only contain a file name in format SRCIP~KEYNAME~DSTIP.rbk

			
				if( (statuspart[0] != statuspart[2])||(statuspart[2]!=GetLocalIP()) )
				{
					return false;
				}
				//SRCIP and DSTIP/ thisIP must match, KEYNAME should be a key name
			
				string tempFile = "RenamedRbk.rbk";

				//rename the chosen RBK file, to be able to load the rolled back key from it, 
				//without leaving the present key unsaved

				try
				{
			
					// The old temp file is removed first because File.Copy without overwrite
					// throws when the target exists; deleting the original afterwards leaves the
					// snapshot only under the temp name.
					File.Delete(this._fileHandler.pathName + this.localrollbackDirectory + tempFile) ;

					File.Copy( filenames[0], this._fileHandler.pathName + this.localrollbackDirectory + tempFile );
				
					File.Delete( filenames[0] );

				}
				catch(Exception e)
				{
					Console.WriteLine("\n{0}", e.Message);
					return false;
				}




				//_keyName gets temporarily changed while the rollback procedure because it is used by
				//all methods

				string keyNameclone = ValidityChecker.getKeyfromFileName( Path.GetFileName( filenames[0] ) );
				//keyNameclone is keyname from the file name
				this._keyName = keyNameclone;

				//save the current version of the key, so that we can use the saveRollback function
				//to put back the rolledbacked key
				string fileName= this.GetLocalIP()+"~"+tkey+"~"+this.GetLocalIP()+"~"+opid+".rbk";

				_hive.hiveKey = _keyName;

				if( !_hive.writeHiveToFile( this._fileHandler.pathName+this.localrollbackDirectory+fileName,  _keyName ) )
					return false;
			

		
				//now rb to the file opened
				_hive.hiveKey = _keyName;


				// The key is loaded from the temp copy, which stays in the directory afterwards.
				if( !_hive.loadHiveFromFile( this._fileHandler.pathName + this.localrollbackDirectory + tempFile ,  _keyName ) )
					return false;
				

				return true;
			}
			catch(Exception e)
			{
				Console.WriteLine("\n {0}", e.Message);
				return false;
			
			}
		}

		//main destination handler for a rollback request from another machine
	
		private bool RollbackRequestService() 
		{
			string temp;

			
			// Swapping the addresses turns the message into a reply to the requester, so from here
			// sourceIP is this machine.
			temp = _Msg.destinationIP;
			_Msg.destinationIP = _Msg.sourceIP;
			_Msg.sourceIP = temp;

			if( _Msg.errorMsgType == RegEnumErr.NO_ERROR && _Msg.errorText == "" )
			{
				//validity check here
				string searchFilename;
				
				
				
				// After the swap the pattern is thisMachine~key~requester~*.rbk, using the key
				// name as received.
				searchFilename = _Msg.sourceIP+"~"+_keyName+"~"+_Msg.destinationIP+"~*.rbk";
				ArrayList existingFiles = this._fileHandler.searchFiles( searchFilename, this._keyName );
				
				
				//rbg file with 2 keynames will imply that keyname~ search will reveal 2 files
				if ( existingFiles.Count != 1 )
				{
					_Msg.errorMsgType = RegEnumErr.ROLLBACK_REPLY_ERROR;
					_Msg.errorText = "Rollback for that key by this m/c is not possible";
					
					RollbackReplySend();
					return false;
				}
			
				//with isvalidFileName... search with keyname will not reveal the 2 keynames in same rbk
				if ( !this.isValidFileName( (string) existingFiles[0],_Msg.regkeyObject.keyName ) )
				{
					_Msg.errorMsgType = RegEnumErr.ROLLBACK_REPLY_ERROR;
					_Msg.errorText = "Rollback for that key by this m/c is not possible due to invalid file name";
					
					RollbackReplySend();
					return false;
				}

				// RollbackReplySend deletes this same temp name at the end of every reply.
				string tempFileName = "RenamedRbk.rbk";

				//to avoid clash with if a file with same file name exists
				_fileHandler.deleteFile( tempFileName );
				
				
				//now rename the rbk file locally to restore the previous location, if rollback fails

				if (!_fileHandler.renameFile((string)existingFiles[0], tempFileName))
				{
					_Msg.errorMsgType = RegEnumErr.ROLLBACK_REPLY_ERROR;
					_Msg.errorText = "Rollback file in destination machine could not be renamed temporarily";
					
					RollbackReplySend();
					return false;
				}
				

				// The key being replaced is saved under this operation ID and becomes the next
				// rollback point.
				searchFilename = _Msg.sourceIP+"~"+_keyName+"~"+_Msg.destinationIP+"~"+_Msg.operationID+".rbk";
				
				_hive.hiveKey = _keyName;
				
				if ( !_hive.writeHiveToFile( _fileHandler.pathName + @_rollbackDirectory + searchFilename, _keyName ) )
				{
					_Msg.errorMsgType = RegEnumErr.ROLLBACK_REPLY_ERROR;
					_Msg.errorText = "Key given in destination machine could not be saved temporarily";
					
					//give the rollback file its name back, as it is still the one to roll back to
					_fileHandler.renameFile(tempFileName, (string)existingFiles[0]);
					RollbackReplySend();
					return false;
				}


					
				//now rollback to the file
				
				_hive.hiveKey = _keyName;
				
				if ( !_hive.loadHiveFromFile( _fileHandler.pathName + @_rollbackDirectory + tempFileName, _keyName ) )
				{
					_Msg.errorMsgType = RegEnumErr.ROLLBACK_REPLY_ERROR;
					//can't restore it back to temp file IF load unsucessful
					_Msg.errorText = "Rollback file in destination machine could not be restored";
					
					//drop the key's new save and give the rollback file its name back
					_fileHandler.deleteFile(searchFilename, _keyName);
					_fileHandler.renameFile(tempFileName, (string)existingFiles[0]);
					RollbackReplySend();
					return false;
				}
				
				
				
				
				
				_Msg.errorMsgType = RegEnumErr.NO_ERROR;
				_Msg.errorText = "";
				
				// The result of RollbackReplySend is not checked, so true is returned even if the
				// temp file could not be deleted, though _Msg then carries an error.
				RollbackReplySend();
				
				return true;
			
			
			}
			else
			{
				_Msg.errorMsgType = RegEnumErr.ROLLBACK_REPLY_ERROR;
				_Msg.errorText = "Registry Module did not receive rollback request in proper format";
				
				RollbackReplySend();
				return false;
			}
		}

		private bool RollbackReplySend() 
		{
			
			// Every path through here turns the message into a reply.
			_Msg.messageType = RegEnumMsg.ROLLBACK_REPLY;
			string tempFileName = "RenamedRbk.rbk";
			
			if( _Msg.errorMsgType == RegEnumErr.NO_ERROR && _Msg.errorText == "" )
			{
				
				_Msg.regkeyObject.keyName = _keyName;
				_Msg.operationID = _Msg.operationID;

				// Success holds only if the temp file was found and its delete succeeded;
				// otherwise the reply becomes an error.
				int resultOfDelete = (_fileHandler.searchFiles(tempFileName)).Count;
				bool resultOfSearch = _fileHandler.deleteFile( tempFileName );
               
				if (( resultOfDelete >= 1)
					&&(resultOfSearch!=false))
				{
					return true;
				}
				else
				{
					_Msg.errorMsgType = RegEnumErr.ROLLBACK_REPLY_ERROR;
					_Msg.errorText = "Temp Rollback file in destination machine could not be deleted";
					return false;
				}
			
			}
			else
			{
				// Error path: the temp file is deleted without checking, and an existing error
				// text is kept, with a generic text only when none is set.
				_Msg.errorMsgType = RegEnumErr.ROLLBACK_REPLY_ERROR;
           
				
				//delete temp rollback files if any
				bool resultOfDelete = _fileHandler.deleteFile( tempFileName );

				if( _Msg.errorText == "" )
					_Msg.errorText = "Registry could not reply to rollback request due to unknown reason";

				return false;
			}
		}

		private bool RollbackReplyService()
		{
			
			string temp;

			
			// Swaps the addresses back; only replies to operations recorded by RollbackRequestSend
			// are accepted.
			temp = _Msg.destinationIP;
			_Msg.destinationIP = _Msg.sourceIP;
			_Msg.sourceIP = temp;

			//remove an operation from the current database
			if ( this._msgTable.Contains( _Msg.operationID ) )
			{
				RegistryMessage rm =(RegistryMessage) this._msgTable[ _Msg.operationID ];
				
				// The entry is removed whether the reply reports success or an error.
				this._msgTable.Remove( _Msg.operationID );

			}
			else
			{
				return false;
			}

			
			// True only for a reply carrying no error.
			if( _Msg.errorMsgType == RegEnumErr.NO_ERROR && _Msg.errorText == "" )
			{
			

				return true;
			}

			return false;
		}
		
		

		/// <summary>
		/// Save Local Rollback
		/// </summary>
		public bool SaveLocalRollbackInfo(string rollbackFileName, string keyName)
		{
			//keyName  /      //file = src~keyName~dst~operationID
			bool NO = false;
			bool YES = true;

			rollbackFileName = ValidityChecker.changeFilenameWE(rollbackFileName, keyName);

			//rollbackFileName has .rbk extension

			string deleteSearchPath;
			deleteSearchPath = "*~" + keyName +"~*.rbk";
			
			bool deleteStatus = true;

			string[] filenames = null;

			string currentdirectory="";

			try
			{
				// The working directory is captured here and set again after the write on both
				// branches.
				currentdirectory=Directory.GetCurrentDirectory();
				// The key from the file name is converted to '=' form as in localrollBack, so the
				// search matches every local snapshot of that key regardless of IPs or operation.
				string tempkeyname= ValidityChecker.getKeyfromFileName(rollbackFileName);
		
				string[] keyParts;
				string tkey="";
				keyParts=tempkeyname.Split(new Char [] {'\\'});

				for (int i = 0; i < keyParts.Length - 1; i++)
				{
					tkey = tkey + keyParts[i] + "=";
				}

				tkey = tkey + keyParts[keyParts.Length-1];


				filenames = Directory.GetFiles(this._fileHandler.pathName + this.localrollbackDirectory, "*~" + tkey +"~*.rbk");
			}
			catch(Exception e)
			{
				Console.WriteLine("\n {0}",e.Message);
				deleteStatus &= NO;
			}

			// An exception before GetFiles returned leaves filenames null, and nothing is written.
			if (filenames == null)
				return false;

			// A failed delete does not stop the loop; it is kept in deleteStatus, and the result
			// is true only if every delete and the write succeeded.
			foreach( string s in filenames)
			{
				try
				{
					File.Delete( s );
				}
				catch(Exception e)
				{
					Console.WriteLine("\n{0}",e.Message);
					deleteStatus &= NO;
				}
			}

			//keyName is given from main program
			_hive.hiveKey = keyName;


			//write the rollback info infor local database
			if ( !_hive.writeHiveToFile( this._fileHandler.pathName + this.localrollbackDirectory + rollbackFileName, keyName ) )
			{
				Directory.SetCurrentDirectory(currentdirectory);
				return deleteStatus &= NO;
				
			}
			else
			{
				Directory.SetCurrentDirectory(currentdirectory);
				return deleteStatus &= YES;
			}
				
		}

		/// <summary>
		/// Deletes every snapshot of this key before writing the new one, so RollbackRequestService
		/// finds exactly one; the first failed delete returns false without writing.
		/// </summary>
		public bool SaveRollbackInfo(string rollbackFileName, string keyName)
		{
			//keyName  /      //file = src~keyName~dst~operationID

			//format of rollbackfilename src~keyname~dst
			
			string deleteSearchPath;

			deleteSearchPath = "*~" + keyName +"~*.rbk";
			
			ArrayList filenames = this._fileHandler.searchFiles( deleteSearchPath ,keyName );

			
			foreach ( string filename in filenames )
			{
				deleteSearchPath = filename;

				if ( !this._fileHandler.deleteFile( deleteSearchPath ,keyName ) )
				{
					return false;
				}
			}
			
			//keyName is given from main program
			_hive.hiveKey = keyName;


			//write the rollback info infor local database
			if ( !_hive.writeHiveToFile( this._fileHandler.pathName + @_rollbackDirectory + rollbackFileName, keyName ) )
			{
				return false;
			}
			else
			{
				return true;
			}



		}

		/// <summary>
		/// The name must suit the key, the key must be valid, and the exact name must match exactly
		/// one file.
		/// </summary>
		private bool isValidFileName(string fileName, string keyName)
		{
			fileName = Path.GetFileName( fileName );

			if ( !ValidityChecker.isValidFileName( fileName, keyName ) )
				return false;
			
			if ( !ValidityChecker.isKeyNameValid( keyName ) )
				return false;
			
			ArrayList existingFiles = this._fileHandler.searchFiles( fileName );
			
			if ( existingFiles.Count != 1 )
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// errorMsgType is set only for request and reply messages; for other types just the text
		/// changes.
		/// </summary>
		private void formErrorMessage(ref RegistryMessage rMsg, string errText )
		{
			

			rMsg.errorText = errText;
			
			if( rMsg.messageType == RegEnumMsg.ROLLBACK_REQUEST )
				rMsg.errorMsgType = RegEnumErr.ROLLBACK_REQUEST_ERROR;
			
			else if( rMsg.messageType == RegEnumMsg.ROLLBACK_REPLY )
				rMsg.errorMsgType = RegEnumErr.ROLLBACK_REPLY_ERROR;
			
		}

	}
}
