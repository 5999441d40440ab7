using System;
using Microsoft.Win32;
namespace RegistryInterface
{
	/// <summary>
	/// Wraps one registry key path and splits it into a root name and a subkey path for saving to
	/// and restoring from hive files.
	/// </summary>
	public class hive
	{
	
		private hiveSupport		_hivesupport;
		private string			_hiveKey;
		
		public string hiveKey{get{return _hiveKey;} set{_hiveKey = value;}}

		public hive()
		{
			_hiveKey		= "";
			_hivesupport	= new hiveSupport();
		}

		/*								findRoot
		
		The FindRoot function is a utility function to find the root of the key.
		This function checks the Key that passed to it and finds root of key.
		The  return value is a string, which should be one among the
		following values:
			HKEY_CLASSES_ROOT
			HKEY_CURRENT_USER
			HKEY_LOCAL_MACHINE
			HKEY_USERS
			HKEY_CURRENT_CONFIG
			HKEY_DYN_DATA
			HKEY_PERFORMANCE_DATA 
		The return type is a string object
		*/


		public string findRoot(string key)
		{
			string retValue = key;

			try
			{
				// Only the first backslash splits the key, so "HKEY_LOCAL_MACHINE\SOFTWARE\App"
				// gives "HKEY_LOCAL_MACHINE"; a key with no backslash is returned whole as its own
				// root.
				if(key.IndexOf("\\",0)!=-1 && key!="")
					retValue = key.Substring(0,key.IndexOf('\\',0));
				else
					retValue = key;

			}
			catch(Exception e)
			{
					Console.WriteLine("Error in FindRoot(string Key) function");
					Console.WriteLine(e.ToString());
					// A null key throws in IndexOf and lands here, so callers get "" rather than
					// an exception.
					return "";
			}
			return retValue;
		}

		/*						GetRootKey
		
		The GetRoot key is an useful utility function that can be used while
		creating the Registry object as it gets the Root for Registry that client
		can use. 
		The return type is the handle to root key for Registry object which will
		be used in local machine operations.
		*/

		public RegistryKey GetRootKey(string key)
		{
			string rootValue = findRoot(key);
			RegistryKey baseKey = null;
			
			try
			{
				// An unknown root name, or an empty one, leaves baseKey null, and callers treat
				// null as an invalid key.
				if(rootValue!="")
				{
					if(rootValue=="HKEY_CLASSES_ROOT")
						baseKey = Registry.ClassesRoot;
					if(rootValue=="HKEY_CURRENT_USER")
						baseKey = Registry.CurrentUser;
					if(rootValue=="HKEY_LOCAL_MACHINE")
						baseKey = Registry.LocalMachine;
					if(rootValue=="HKEY_USERS")
						baseKey = Registry.Users;
					if(rootValue=="HKEY_CURRENT_CONFIG")
						baseKey = Registry.CurrentConfig;
					if(rootValue=="HKEY_DYN_DATA")
						baseKey = Registry.DynData;
					if(rootValue=="HKEY_PERFORMANCE_DATA")
						baseKey = Registry.PerformanceData;
				}
			}
			catch(Exception e)
			{
					Console.WriteLine("Error in GetRootKey Function");
					Console.WriteLine(e.ToString());
					return null;
			}
			return baseKey;
		}


		/*								findRemainderKey
		
		The FindRemainderKey function is a utility function to find the subkey given the full key that client
		supplies.
		This function takes a string as input that is key.
		The return type is a string.
		*/


		public string findRemainderKey(string key)
		{
			string retValue = key;

			try
			{
				// Returns everything after the first backslash, so "HKEY_USERS\S\Env" gives
				// "S\Env"; with no backslash the whole key comes back unchanged.
				if(key.IndexOf("\\",0)!=-1 && key!="")
					retValue = key.Substring(key.IndexOf("\\",0)+1,key.Length-key.IndexOf("\\",0) - 1);
				else
					retValue = key;
			}
			catch(Exception e)
			{
					Console.WriteLine("Error in findRemainderKey(string key) Function");
					Console.WriteLine(e.ToString());
					return "";
			}

			return retValue;
		}
		
		
		public bool IsKeyValid()
		{
			RegistryKey baseKey = GetRootKey(_hiveKey);
			RegistryKey requiredKey = null;
			string remaininigString = findRemainderKey(_hiveKey);
			bool retValue = false;

			if(baseKey!=null)
			{
				try
				{
					// The remainder equals the full key only when there is no backslash, which
					// means the key is a bare root and nothing needs to be opened.
					if(_hiveKey!=remaininigString)
					{
						requiredKey = baseKey.OpenSubKey(remaininigString);

						if(requiredKey==null)
							retValue = false;
						else
						{
							retValue = true;
							requiredKey.Close();
						}
					}
					else
						retValue = true;
							
					// The base key is closed on both paths, and the catch block closes it again.
					baseKey.Close();
				}
				catch(Exception e)
				{
					baseKey.Close();
					Console.WriteLine("Error in hive.IsKeyValid() Function");
					Console.WriteLine(e.ToString());
					return false;
				}
			}
            else
                retValue = false;
			
			return retValue;
		}
		
		
		public bool writeHiveToFile(string fileName, string hiveKey)
		{
			string changedFileName	= changeFilenameWE(fileName, hiveKey);
    	
			if(!_hivesupport.writeHiveToFile(changedFileName, findRemainderKey(hiveKey), findRoot(hiveKey)))
			{
				Console.WriteLine("\n Error in saving \n");
				return false;
			}
			return true;
		}

		
		/// <summary>
		/// Replaces the key inside the file name with its parts joined by "=", so
		/// "a~HKLM\SW~b~1.reg" with key "HKLM\SW" becomes "a~HKLM=SW~b~1.reg"; this keeps the key's
		/// backslashes out of the path.
		/// </summary>
		public string changeFilenameWE(string fileName, string hiveKey)
		{
			try
			{
				// If the key is not in the name, or is a bare root with no backslash, the name is
				// returned unchanged.
				if(fileName.IndexOf(hiveKey) == -1)
					return fileName;

			
				string keyString		= hiveKey;
				string[] subKeyStrings	= keyString.Split('\\');
				int numberOfSubKeys		= subKeyStrings.Length;
				if(numberOfSubKeys ==1)
					return fileName;
			
				string newKeyString = "";
			
				foreach(string str in subKeyStrings)
						newKeyString = newKeyString + str  + "=";

				newKeyString= newKeyString.Remove(newKeyString.Length-1,1);

				int index = fileName.IndexOf(hiveKey);
				int length = index  + hiveKey.Length;
				fileName = fileName.Remove(index,hiveKey.Length);
				fileName = fileName.Insert(index,newKeyString);
				return fileName;
			}
			catch(Exception e)
			{
				Console.WriteLine("\n {0}",e.Message);
				return "";
			}
		}

		public bool loadHiveFromFile(string fileName, string hiveKey)
		{
			// The key is rewritten in the whole name, as writeHiveToFile does, so that a key of
			// several levels, whose backslashes would split a bare file name, gives the saved name.
			string changedFileName	= changeFilenameWE(fileName,hiveKey);
					
			if(!_hivesupport.loadHiveFromFile(changedFileName, findRemainderKey(hiveKey), findRoot(hiveKey)))
			{
				Console.WriteLine("\n Error in restoring \n");
				return false;
			}
			return true;
		}
	}
}
