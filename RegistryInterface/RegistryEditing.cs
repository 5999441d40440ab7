/*
 * Reads and rewrites Windows registry keys on behalf of registry messages, each key named by a
 * path whose first segment is a hive. The public methods split that path and map the hive through
 * getRootKey. On a request message they only fill the message's key object; on a reply message
 * they open the key and read or write its values. Before any write, a rollback copy of the key is
 * saved through the rollback handler under a name that getfileName builds. The two handlers and
 * the last key, value and file names used are instance state shared by every call.
 */
using System;


namespace RegistryInterface
{
	/// <summary>
	/// This class contains methods to  Get and Update the registry.
	/// </summary>
	public class RegistryEditing   
	{

		private string _IP;
		private string _fileName;
		/// <summary>
		/// When getValue or getChildren get an invalid name, they keep the _keyName from an earlier
		/// call and act on that earlier key.
		/// </summary>
		private string _keyName;
		private string _valueName;
		private string _valueData;
		/// <summary>
		/// These two handlers are set only by the two-argument constructor; with the empty
		/// constructor they stay null, so match, matchL and delete fail on their first use.
		/// </summary>
		private CRegistryFileHandler _regFileHnd;
		private CRegistryRollback _regRollback;
		
		public RegistryEditing()
		{

		}
		public RegistryEditing(CRegistryRollback ro,CRegistryFileHandler rfh)
		{
			_regRollback = ro;
			_regFileHnd = rfh;
		}
		/// <summary>
		/// This method returns an array list of hive names 
		/// </summary>
		public System.Collections.ArrayList getHiveNames()
		{

			// Lists five hives, although getRootKey also accepts HKEY_DYN_DATA and
			// HKEY_PERFORMANCE_DATA.
			System.Collections.ArrayList alHiveNames = new System.Collections.ArrayList();
			alHiveNames.Add("HKEY_CLASSES_ROOT");
			alHiveNames.Add("HKEY_CURRENT_CONFIG");
			alHiveNames.Add("HKEY_CURRENT_USER");
			alHiveNames.Add("HKEY_LOCAL_MACHINE");
			alHiveNames.Add("HKEY_USERS");
			return alHiveNames;

		}



		private bool isValidString(string str)
		{
			// Rejects null, the empty string and a single space, but accepts longer runs of
			// spaces.
			return ((str!=null) && (str !="")&&(str!=" "));
		}
		/// <summary>
		/// This method gets the values given the key-name (ex: HKEY_CURRENT_USER\\Software\\microsoft\\windows)
		/// </summary>
		public bool getValue(string keyName, ref RegistryMessage rm)
		{
			// A request only records the key name in the message, and a reply reads the key's
			// values into it; any other message type, or an exception outside the inner handlers,
			// gives false.
			try
			{
				// Validate keyName
                if ( isValidString(keyName))
				{
					_keyName = keyName;
					_IP = rm.destinationIP;
				}
				if(rm.messageType==RegEnumMsg.RETRIEVE_VALUES_REQUEST)
				{
					rm.regkeyObject.keyName = _keyName;
					return true;
				}
				//this is request msg
				else if (rm.messageType == RegEnumMsg.RETRIEVE_VALUES_REPLY)
				{
					// Splits e.g. HKEY_CURRENT_USER\\Software\\A into the hive HKEY_CURRENT_USER
					// and rejoins the rest as the subkey path Software\\A.
					string[] config = _keyName.Split('\\');//contains key hive name,key name ,value name
					Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine;
					rkey = getRootKey(config[0]);
					string valueKey ="";
					for(int i=1;i<config.Length;i++)
					{
						if(i==1)
							valueKey = config[1];
						else
							valueKey = valueKey + "\\" + config[i];
					}
					// OpenSubKey returns null for a missing key, so GetValueNames then throws and
					// the reply is marked RETRIEVE_REPLY_ERROR.
					try
					{
						//open for reading
						rkey = rkey.OpenSubKey(valueKey);
						foreach(string str in rkey.GetValueNames())
						{
							try
							{
								// Each value is added to the names, types and values lists in
								// turn; if reading it throws midway, the catch trims the lists
								// back to equal length.
								rm.regkeyObject.entryNames.Add(str);
								rm.regkeyObject.entryTypes.Add(rkey.GetValue(str).GetType().ToString());
								rm.regkeyObject.entryValues.Add(rkey.GetValue(str).ToString());
								rm.regkeyObject.valueCount++;

							}
							catch(Exception)
							{
								// Remove the added name and type.
								if (rm.regkeyObject.entryNames.Count > rm.regkeyObject.entryTypes.Count)
								{
									// Assumes valueCount equals the number of complete entries:
									// with two complete entries and a third name added before its
									// type failed, valueCount is 2, and index 2 holds the stray
									// name.
									rm.regkeyObject.entryNames.RemoveAt( rm.regkeyObject.valueCount  );

								}
								if (rm.regkeyObject.entryTypes.Count > rm.regkeyObject.entryValues.Count)
								{
									rm.regkeyObject.entryNames.RemoveAt( rm.regkeyObject.valueCount  );
									rm.regkeyObject.entryTypes.RemoveAt( rm.regkeyObject.valueCount  );
								}
							}
						}

						rkey.Close();
					}
					catch(Exception)
					{
						rm.errorMsgType = RegEnumErr.RETRIEVE_REPLY_ERROR; 
						return false;
					}
					return true;
				}
				return false;
			}
			catch(Exception)
			{
				return false; 
			}
			
		}

		


		/// <summary>
		/// This method retrieves the child names given the key name(ex: HKEY_CURRENT_USER
		/// </summary>
		public bool getChildren(string keyName, ref RegistryMessage rm)
		{
			// Uses the same request and reply split as getValue, but the reply collects subkey
			// names into Children instead of values.
			try
			{
				// Validate keyName
				if ( isValidString(keyName))
				{
					_keyName = keyName;
					_IP = rm.destinationIP;
				}
				if(rm.messageType==RegEnumMsg.RETRIEVE_CHILDREN_REQUEST)
				{
					rm.regkeyObject.keyName = _keyName;
					return true;
				}
				//this is request msg
				else if (rm.messageType == RegEnumMsg.RETRIEVE_CHILDREN_REPLY)
				{
					string[] config = _keyName.Split('\\');//contains key hive name,key name ,value name
					Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.ClassesRoot;
					rkey = getRootKey(config[0]);
					string valueKey ="";
					for(int i=1;i<config.Length;i++)
					{
						if(i==1)
							valueKey = config[1];
						else
							valueKey = valueKey + "\\" + config[i];
					}
					try
					{
						//open for reading
						rkey = rkey.OpenSubKey(valueKey);
						foreach(string str in rkey.GetSubKeyNames())
							rm.regkeyObject.Children.Add(str);
						rkey.Close();
					}
					catch(Exception)
					{
						rm.errorMsgType = RegEnumErr.RETRIEVE_REPLY_ERROR; 
						rkey.Close();
						return false;
					}
					return true;
				}
				return false;
			}
			catch(Exception)
			{
				return false;
			}
		}

		
		/// <summary>
		/// this method handles the case when a user has imported and wants to edit the key structure given the file-name
		/// </summary>
		public bool match(string fileName, ref RegistryMessage rm)
		{
			try
			{
				// The name must have four '~'-separated parts and end in .reg before the key is
				// derived from it.
				if(!isValidFileName(fileName))
					return false;
				if(rm==null)
					return false;
				this._fileName = fileName;
				this._keyName = ValidityChecker.getKeyfromFileName(fileName);
				try
				{
					// Only MATCH_REPLY changes the registry, and it saves the key's current state
					// as a .rbk rollback file before loading the received .reg file, so a failed
					// save stops the import.
					if(rm.messageType==RegEnumMsg.MATCH_REPLY)
					{
						//messagetype is edit-value write the orginal registry to 
						//out backup file 
						if(this._regRollback.SaveRollbackInfo(getfileName(rm.destinationIP,this._keyName,rm.sourceIP,rm.operationID,"rbk"),this._keyName))
						{
							hive hiv = new hive();
							//take the entries from the file and load them into registry
							if(_regFileHnd.ifFileReceivedFromWire(fileName,rm.destinationIP,rm.sourceIP))

							{
								// rm.fileName is appended to the backup directory, so a name with
								// any directory part, or . or .., is refused.
								if(!isPlainFileName(rm.fileName))
									return false;
								bool result = hiv.loadHiveFromFile(_regFileHnd.pathName + _regFileHnd.backupDirectory+rm.fileName,this._keyName);
								// The non-short-circuit & deletes the received file even when
								// loading the hive failed, and the result is true only if both
								// steps succeeded.
								result = result &  _regFileHnd.deleteFile(fileName);
								return result;
							}
							else
							{
								return false;
							}
						}
						else
						{
							return false;
						}
					}
				}
				catch(Exception)
				{
					return false;
				}
				return false;
				//do nothing this if for registry messages other than edit_value
			}
			catch(Exception)
			{
				return false;
			}
		}

	
		/// <summary>
		/// Local counterpart of match: the rollback name uses sourceIP on both sides and is saved
		/// with SaveLocalRollbackInfo. No message type is checked, and with no try block,
		/// exceptions reach the caller.
		/// </summary>
		public bool matchL(string path,string fileName, ref RegistryMessage rm)
		{
			if(!isValidFileName(fileName))
				return false;
			this._keyName = ValidityChecker.getKeyfromFileName(fileName);
			//write the orginal registry to 
			//out backup file 
			if(this._regRollback.SaveLocalRollbackInfo(getfileName(rm.sourceIP,this._keyName,rm.sourceIP,rm.operationID,"rbk"),this._keyName))
			{
				hive hiv = new hive();
				if(_regFileHnd.ifFileReceivedFromWire(fileName,rm.destinationIP,rm.sourceIP))

				{
					if(!isPlainFileName(rm.fileName))
						return false;
					bool result = hiv.loadHiveFromFile(_regFileHnd.pathName + _regFileHnd.backupDirectory+rm.fileName,this._keyName);
					result = result &  _regFileHnd.deleteFile(fileName);
					return result;
				}
			}
			return false;
		}

		//def match but has the newkey struct
		public bool match(ref RegKeyObject keyName, ref RegistryMessage rm)
		{
			try
			{
				if ( keyName == null || !isValidString(keyName.keyName) )
				{
					return false;
				}

				Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.ClassesRoot;
				string[] config = keyName.keyName.Split('\\');//config[0] contains key name, config[1]...rest contains value name
				rkey = getRootKey(config[0]);//first part gives hive name
				string valueKey ="";
				//gives the key name without the hive name
				for(int i=1;i<config.Length;i++)
				{
					if(i==1)
						valueKey = config[1];
					else
						valueKey = valueKey + "\\" + config[i];
				}
				//used for getting request_key
				_fileName = this.getfileName(rm.destinationIP,keyName.keyName,rm.sourceIP ,rm.operationID ,"rbk");
				//method deals with edit_values
				if(rm.messageType == RegEnumMsg.MATCH_REPLY)
				{
					try
					{
						// The rollback file is written before any value is deleted, so the key's
						// prior values are on disk even if addNew then fails on a key already
						// emptied.
						if(this._regRollback.SaveRollbackInfo(_fileName,keyName.keyName))
						{
							//1.take the entries in entryValues and register
							//2.delete the entries sent client-key
							//3.enter the new key which came as input parameter
							rkey = rkey.OpenSubKey(valueKey,true);
							// Names and values are copied into arrays and paired by index.
							// entryTypes is not read; getType decides from each value's text
							// whether it is stored as a number or as a string.
							string[] entryNames = new string[keyName.entryNames.Count];
							keyName.entryNames.CopyTo(entryNames);
							string[] entryValues = new string[keyName.entryValues.Count];
							keyName.entryValues.CopyTo(entryValues);
							if(!deleteCurrent(rkey))//delete the entries
							{
								rkey.Close();
								return false;
							}
							if(!addNew(rkey,entryNames,entryValues))//insert the client-key entries
							{
								rkey.Close();
								return false;
							}
							rm.regkeyObject = keyName;
							rkey.Close();
							return true;
						}
						else
							return false;
					}
					catch(Exception)
					{
						return false;
					}
				}
				else if(rm.messageType == RegEnumMsg.MATCH_REQUEST)
				{
					//take the key and make regobject
					try
					{
						// A request fills the passed object with the live key's values;
						// rm.regkeyObject is set inside the loop, so a key without values leaves
						// the message's object unchanged.
						rkey = rkey.OpenSubKey(valueKey);
						foreach(string s in rkey.GetValueNames())
						{
							keyName.valueCount++;
							keyName.entryNames.Add(s);
							keyName.entryTypes.Add(rkey.GetValue(s).GetType().ToString());
							keyName.entryValues.Add(rkey.GetValue(s).ToString());
							rm.regkeyObject = keyName;
						}
						rkey.Close();

					}
					catch(Exception)
					{
						rkey.Close();
						return false;
					}
				}
				// Message types other than MATCH_REPLY and MATCH_REQUEST still return true.
				return true;
			}
			catch(Exception)
			{
				return false;
			}

		}

		public bool match(string entryName, string entryValue, ref RegistryMessage rm )
		{
			try
			{
				
				_valueData = entryValue;
				Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.ClassesRoot;
				string strToSearch = entryName;
				// The last segment names the value: HKEY_CURRENT_USER\\Software\\A\\Size gives the
				// key path Software\\A and the value name Size.
				string[] config = strToSearch.Split('\\');//contains key hive name,key name ,value name
				rkey = getRootKey(config[0]);
				_valueName = config[config.Length-1];
				string valueKey ="";
				for(int i=1;i<config.Length-1;i++)
				{
					if(i==1)
						valueKey = config[1];
					else
						valueKey = valueKey + "\\" + config[i];
				}
				_keyName = config[0] + "\\" + valueKey;
			
				_fileName = this.getfileName(rm.destinationIP,config[0] +"\\"+valueKey ,rm.sourceIP,rm.operationID ,"rbk");
				if (rm.messageType == RegEnumMsg.MATCH_REPLY)
				{
					try
					{
						bool isLocal = false;
						// Equal source and destination addresses mean the change is on this peer,
						// so the rollback goes through SaveLocalRollbackInfo.
						if(rm.destinationIP==rm.sourceIP)
							isLocal = true;
						bool doSave = false;
						if(isLocal)
							doSave=this._regRollback.SaveLocalRollbackInfo(_fileName,_keyName);
						else
							doSave=this._regRollback.SaveRollbackInfo(_fileName,_keyName);
						if (doSave)
						{
							rkey = rkey.OpenSubKey(valueKey,true);
							// A value made only of digits is written as a number, e.g. "96"
							// becomes 96; anything else, including "-5" or an empty string, is
							// written as text.
							int type = getType(_valueData);
							if(type != -1)
							{
								rkey.SetValue(_valueName,type);
							}
							else
							{
								rkey.SetValue(_valueName,_valueData);
							}
							rkey.Close();
						}
						else
						{
							return false;
						}
					}
					catch(Exception)
					{
						rkey.Close();
						return false;
					}
				}
				// This check is separate rather than an else branch, so a reply also reaches it
				// but does not match it; a request just appends the name and value, with no type.
				if(rm.messageType == RegEnumMsg.MATCH_REQUEST)
				{
					rm.regkeyObject.entryNames.Add(entryName);
					rm.regkeyObject.entryValues.Add(entryValue);
					rm.regkeyObject.valueCount++;
				}
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}	

		/// <summary>
		/// gets the corresponding hive names
		/// </summary>
		private Microsoft.Win32.RegistryKey getRootKey(string name)
		{

				// Matching is exact and case-sensitive, and any unknown name, e.g. HKLM, falls
				// through to LocalMachine.
				switch(name)
				{
					case "HKEY_CLASSES_ROOT":
						return Microsoft.Win32.Registry.ClassesRoot;
					case "HKEY_CURRENT_CONFIG":
						return Microsoft.Win32.Registry.CurrentConfig;
					case "HKEY_CURRENT_USER":
						return Microsoft.Win32.Registry.CurrentUser;
					case "HKEY_LOCAL_MACHINE":
						return Microsoft.Win32.Registry.LocalMachine;
					case "HKEY_USERS":
						return Microsoft.Win32.Registry.Users;
					case "HKEY_DYN_DATA":
						return Microsoft.Win32.Registry.DynData;
					case "HKEY_PERFORMANCE_DATA":
						return Microsoft.Win32.Registry.PerformanceData;
				}
			return Microsoft.Win32.Registry.LocalMachine;

		}

		//def delete but no keyname kind of local
		public bool delete(string keyName,string srcip,string opId)
		{
			// The rollback copy is saved first, and a failure there returns false before the key
			// is touched. Only the key's values are removed, not the key or its subkeys.
			if(! this._regRollback.SaveLocalRollbackInfo(  getfileName(srcip,keyName,srcip ,opId ,"rbk"),keyName) )
				return false;
			Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.ClassesRoot;
			string[] config = keyName.Split('\\');//contains key hive name,key name 
			rkey = getRootKey(config[0]);
			string valueKey ="";
			for(int i=1;i<config.Length;i++)
			{
				if(i==1)
					valueKey = config[1];
				else
					valueKey = valueKey + "\\" + config[i];
			}
            
			try
			{
				rkey = rkey.OpenSubKey(valueKey,true);
				//delete all the values
				bool deleted = deleteCurrent(rkey);//delete all values
				rkey.Close();
				if(!deleted)
					return false;
			}
			catch(Exception)
			{
				return false;
			}
			return true;
		}

		//deletes the values
		private bool deleteCurrent(Microsoft.Win32.RegistryKey ourkey)
		{
			try
			{
				// Stops at the first value that cannot be deleted, and values already removed stay
				// removed.
				foreach(string s in ourkey.GetValueNames())
				{
					ourkey.DeleteValue(s);
				}
			}
			catch(Exception)
			{
				return false;
			}
			return true;
		}

		//rollback method used by rollback 
		public bool matchR(string entryName, string entryValue)
		{
			// Writes one value like match(entryName, entryValue, rm) but saves no rollback copy
			// and involves no message; it also overwrites the shared _valueName.
			Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.ClassesRoot;
			string[] config = entryName.Split('\\');//contains key hive name,key name ,value name
			rkey = getRootKey(config[0]);
			_valueName = config[config.Length-1];
			string valueKey ="";
			for(int i=1;i<config.Length-1;i++)
			{
				if(i==1)
					valueKey = config[1];
				else
					valueKey = valueKey + "\\" + config[i];
			}
			try
			{
				rkey = rkey.OpenSubKey(valueKey,true);
				int type = getType(entryValue);
				if(type != -1)
				{
					rkey.SetValue(_valueName,type);
				}
				else
				{
					rkey.SetValue(_valueName,entryValue);
				}
				rkey.Close();
			}
			catch(Exception)
			{
				return false;
			}
			return true;
		}
		//to write to both old and new case kind of rollback
		private bool addNew(Microsoft.Win32.RegistryKey ourkey,string[] entryNames,string[] entryValues)
		{
			try
			{
				// Expects entryValues to be at least as long as entryNames; a shorter array or a
				// failed write returns false, with the earlier values already written.
				for(int i=0;i<entryNames.Length;i++)
				{
					int type = getType(entryValues[i]);
					if(type != -1)
						ourkey.SetValue(entryNames[i],type);
					else
						ourkey.SetValue(entryNames[i],entryValues[i]);
				}
			}
			catch(Exception)
			{
				return false;
			}
			return true;
		}
		private string getfileName(string sourceIP,string keyName,string destIP,string operationID,string extension)
		{
			return sourceIP + "~" + keyName + "~" + destIP + "~" + operationID + "."+extension;
		}

		private bool isPlainFileName(string fileName)
		{
			try
			{
				// A name passes only if Path.GetFileName leaves it unchanged: a.reg passes, while
				// dir/a.reg becomes a.reg and is refused.
				return isValidString(fileName) && fileName != "." && fileName != ".."
					&& fileName == System.IO.Path.GetFileName(fileName);
			}
			catch(Exception)
			{
				return false;
			}
		}

		private bool isValidFileName(string fileName)
		{
			// Only the last path segment is checked: a~b~c~1.reg passes, while a~b~1.reg has three
			// parts and fails; a null name makes Split throw.
			fileName = System.IO.Path.GetFileName(fileName);
			if(fileName.Split('~').Length !=4)
				return false;
			else if (!fileName.EndsWith(".reg"))
				return false;
			else 
				return true;

		}
		private int getType(string valueData)
		{
			//is this to handle the valuedatatype to find out if it is
			//string or int
			bool isString = true;//presuming a number
			int iRet = 0;
			int power = 1;
			// Checks characters left to right but adds digits from the right end, so both walks
			// cover the whole string: "305" sums 5*1 + 0*10 + 3*100 = 305.
			for (int i=0; i<valueData.Length;i++)
			{
				if(valueData[i] < '0' || valueData[i] > '9')
				{
					isString = false;
					break;
				}	
				iRet = iRet + power * (valueData[valueData.Length-i-1]-48);
				power = power * 10;
			}
		
			//an empty value is text, not the number 0
			if(isString && valueData.Length > 0)
				return iRet;
			return -1;
		}

		/// <summary>
		/// Writes sample font values to the current configuration.
		/// </summary>
		public static void Main()
		{
			// Opens Software\\Fonts under the current configuration for writing, then stores 96 as
			// a number and a file name as text.
			Microsoft.Win32.RegistryKey config = Microsoft.Win32.Registry.CurrentConfig;
			Microsoft.Win32.RegistryKey fonts = config.OpenSubKey("Software\\Fonts",true);
			fonts.SetValue("LogPixels",96);
			fonts.SetValue("FIXEDFON.FON","vvvvv.fon");
			fonts.Close();
			config.Close();
		}
	}
}
