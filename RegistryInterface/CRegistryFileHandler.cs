/*
 * Keeps .reg and .rbk files in the ~REG and ~RBK subfolders of the process's current directory,
 * and moves them between hosts by starting a FileController copy and then polling an FtpRegCom
 * status object. The constructor creates the working folders. Each file method maps a name to its
 * folder through getPathForFileType, which looks at the extension, and prefixes pathName to it.
 * Overloads that take a keyName first rewrite the name with changeFilenameWE. Several methods
 * change the process-wide current directory and set it back afterwards. The wait loops sleep two
 * seconds per pass, so fileTimeout counts polls, not seconds.
 */
using System;
using System.Collections;
using System.IO;
using FTPREGCOM;
using FileTransfer;

namespace RegistryInterface
{
	/// <summary>
	/// Summary description for RegistryFileHandler.
	/// </summary>
	public class CRegistryFileHandler
	{
		private string _pathName;
		private string _fileName;
		private string _rollbackDirectory;
		private string _backupDirectory;
		private FtpRegCom _ftp;
		private FileController _fileRemoteTransfer;
		/// <summary>
		/// Upper bound on the number of two-second polls in the wire methods; the default of 180
		/// allows about six minutes.
		/// </summary>
		private uint _fileTimeout;
		public uint fileTimeout
		{
			get { return _fileTimeout; } 
			// Zero falls back to the 180 default, so a wait loop always gets at least one poll.
			set { if (value == 0) _fileTimeout = 180; else _fileTimeout = value; }
		}
		public string pathName
		{
			get { return _pathName;}
			// An empty string resets each of these path properties to its default; a null value is
			// stored as it is.
			set { if (value == "") _pathName = ".\\"; else _pathName = value;}
		}
		public string fileName
		{
			get { return _fileName; }
			set { if (value == "") _fileName = "unknown"; else _fileName = value;}
		}
		public string rollbackDirectory
		{
			get { return _rollbackDirectory; }
			set { if (value == "") _rollbackDirectory = @".\~RBK\"; else _rollbackDirectory = value;}

		}
		public string backupDirectory
		{
			get { return _backupDirectory; } 
			set { if (value == "") _backupDirectory = @".\~REG\"; else _backupDirectory = value;}
		}
		public CRegistryFileHandler(FtpRegCom ftp, FileController fileRemoteTransfer)
		{
			_fileRemoteTransfer = fileRemoteTransfer;
			_ftp = ftp;
			_fileTimeout = 180;
			_pathName = ".\\";
			// Directory failures here are only printed, so construction always succeeds even if
			// the folders are missing.
			try
			{
				bool bFoundRBK = false;
				bool bFoundREG = false;
				bool bFoundLocalRBK = false;
				
				// If "~RBK" and "~REG" directories does not exist then create it! 
				// this temp directory will hold any files to be transfer via proxy/ftp
				string[] dirs = Directory.GetDirectories(_pathName);

				// GetDirectories(".\\") returns entries such as ".\\~RBK", which is why the
				// matches use that exact form, including case.
				foreach(string dir in dirs)
				{
					if(dir == @".\~RBK")
						bFoundRBK = true;
					if(dir == @".\~REG")
						bFoundREG = true;
					if(dir == @".\~RBKLOCAL")
						bFoundLocalRBK = true;
				}
				if (!bFoundREG)
					Directory.CreateDirectory(@".\~REG");
				
				if (!bFoundRBK)
					Directory.CreateDirectory(@".\~RBK");

				if(!bFoundLocalRBK)
					Directory.CreateDirectory(@".\~RBKLOCAL");
			}
			catch (Exception e)
			{
				Console.WriteLine("\n {0}", e.Message);
			}

			// These values end in a backslash because callers append the file name straight after
			// them.
			_rollbackDirectory = @".\~RBK\";
			_backupDirectory = @".\~REG\";

		}
		public void shutDownRegistry()
		{
			// The current directory is saved so that each cleanup can step into its folder and
			// come back, because the deletes use relative paths.
			string dir = Directory.GetCurrentDirectory();

			// Empties ~RBK and then ~RBKLOCAL, but only files; subfolders are left in place.
			Directory.SetCurrentDirectory("~RBK");
			string[] files = Directory.GetFiles(".");
			foreach (string file in files)
				File.Delete(file);
			
			Directory.SetCurrentDirectory(dir);

			dir = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory("~RBKLOCAL");

			string[] localRollbackFiles = Directory.GetFiles(".");
			foreach (string localRollbackFile in localRollbackFiles)
				File.Delete(localRollbackFile);
			

			Directory.SetCurrentDirectory(dir);


		}
		public ArrayList searchFiles(string filePattern, string keyName)
		{
			filePattern = changeFilenameWE(filePattern,keyName);
			return searchFiles(filePattern);
		}
		/// <summary>
		/// Returns full paths of the matches, or an empty list if the folder lookup throws.
		/// </summary>
		public ArrayList searchFiles(string filePattern)
		{
			ArrayList list = new ArrayList();
			
			string dir = Directory.GetCurrentDirectory();
			// A bare name with no backslash gets a ~RBK or ~REG prefix, chosen by a case-sensitive
			// "rbk" last segment; GetFileName below strips it again, so the search folder still
			// comes only from getPathForFileType.
			if ((filePattern.Split(new char[] {'\\'})).Length == 1)
				if (filePattern.Split(new char[] {'.'})[filePattern.Split(new char[] {'.'}).Length - 1] == "rbk")
					filePattern = "~RBK\\" + filePattern;
				else
					filePattern = "~REG\\" + filePattern;

			Console.WriteLine(" \n Current Dir = {0}",dir);
			try
			{
				Console.WriteLine(" \n New Dir = {0}", dir + "\\" + _pathName + getPathForFileType(filePattern));

				// With the defaults, "a.rbk" searches cwd + "\\.\\.\\~RBK\\" for the pattern
				// "a.rbk"; a name with another extension searches cwd + "\\.\\" itself.
				string[] fileNames = Directory.GetFiles(dir + "\\" +  _pathName + getPathForFileType(filePattern), System.IO.Path.GetFileName(filePattern));
				foreach (string fileName in fileNames)
				{
					list.Add(fileName);
				}
				Directory.SetCurrentDirectory(dir);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				Directory.SetCurrentDirectory(dir);
			}
			Console.WriteLine(" \n old Dir = {0}",Directory.GetCurrentDirectory());
			return list;
		}
		public bool deleteFile(string fileName, string keyName)
		{
			fileName = changeFilenameWE(fileName,keyName);
			return deleteFile(fileName);
		}
		/// <summary>
		/// Returns true when the delete call does not throw; in .NET that includes a file that was
		/// already absent.
		/// </summary>
		public bool deleteFile(string fileName)
		{
			string currentDirectory;
			try 
			{
				currentDirectory = Directory.GetCurrentDirectory();
			}
			catch (Exception)
			{
				return false;
			}

			try
			{
				// Moves into the folder for this file type so that File.Delete can resolve the
				// bare name relative to it.
				Directory.SetCurrentDirectory(currentDirectory + "\\" +  _pathName + getPathForFileType(fileName));
				File.Delete(fileName);
				Directory.SetCurrentDirectory(currentDirectory);
				return true;

			}
			catch (Exception)
			{
				Directory.SetCurrentDirectory(currentDirectory);
				return false;
			}
		}
		public bool renameFile(string actualfileName, string newfileName, string keyName)
		{
			actualfileName = changeFilenameWE(actualfileName,keyName);
			newfileName = changeFilenameWE(newfileName,keyName);
			return renameFile(actualfileName, newfileName);
		}
		/// <summary>
		/// Both names resolve in the folder picked by the old name's extension, so a rename cannot
		/// move a file between ~RBK and ~REG.
		/// </summary>
		public bool renameFile(string actualfileName, string newfileName)
		{
			string currentDirectory;
			try 
			{
				currentDirectory = Directory.GetCurrentDirectory();
			}
			catch (Exception)
			{
				return false;
				
			}
			string tempPath = getPathForFileType(actualfileName);
			try
			{
				Directory.SetCurrentDirectory(currentDirectory + "\\" +  _pathName + getPathForFileType(actualfileName));
				// Copies with overwrite and then deletes the source, so an existing target is
				// replaced. If the delete fails, both copies remain and the method returns false.
				File.Copy(actualfileName, newfileName, true);
				File.Delete(actualfileName);
				Directory.SetCurrentDirectory(currentDirectory);
				return true;

			}
			catch (Exception)
			{
				Directory.SetCurrentDirectory(currentDirectory);
				return false;
			}
		}

		public bool readEntireFile(string pfileName, ref string fileContent, string keyName)
		{
			pfileName = changeFilenameWE(pfileName,keyName);
			return readEntireFile(pfileName, ref fileContent);
		}
		/// <summary>
		/// On failure it returns false and leaves fileContent as it was, so callers must check the
		/// result before using the content.
		/// </summary>
		public bool readEntireFile(string pfileName, ref string fileContent)
		{
			try
			{
				string currentDirectory = Directory.GetCurrentDirectory();      // UNIX would not work
				// The path is built as an absolute path, so the current directory is never changed
				// here.
				string filePath = currentDirectory + "\\" +  _pathName + getPathForFileType(pfileName) + pfileName;
				StreamReader  streamIn;
				try
				{
					streamIn = new StreamReader(filePath);
				
					// The whole file is read into fileContent.
					fileContent = streamIn.ReadToEnd();
					streamIn.Close();
					Directory.SetCurrentDirectory(currentDirectory);
					return true;
				}
				catch(Exception e)
				{
					Console.WriteLine(e.Message);
					Directory.SetCurrentDirectory(currentDirectory);
					return false;
				}
			}

			catch(Exception e)
			{
				Console.WriteLine("\nFileEncode (Jovials) utility did not work\n");
				Console.WriteLine(e.Message);
				return false;
			}

		}
		public bool writeEntireFile(string fileContent, string pfileName, string keyName)
		{
			pfileName = changeFilenameWE(pfileName,keyName);
			return writeEntireFile(fileContent, pfileName);
		}
		/// <summary>
		/// Creates the file or truncates it, because append is false, then writes the whole string.
		/// </summary>
		public bool writeEntireFile(string fileContent, string pfileName)
		{
			try
			{
				string currentDirectory = Directory.GetCurrentDirectory();			// UNIX would not work
				string filePath = currentDirectory + "\\" +  _pathName + getPathForFileType(pfileName) + pfileName;
				StreamWriter  streamOut;
				try
				{
					streamOut = new StreamWriter(filePath, false);
				
					streamOut.Write(fileContent);
					streamOut.Close();
					Directory.SetCurrentDirectory(currentDirectory);
					return true;
				}
				catch(Exception e)
				{
					Console.WriteLine(e.Message);
					Directory.SetCurrentDirectory(currentDirectory);
					return false;
				}
			}

			catch(Exception e)
			{
				Console.WriteLine("\nFileDecode (Jovials) utility did not work\n");
				Console.WriteLine(e.Message);
				return false;
			}

		}

		/// <summary>
		/// Returns the rollback folder for .rbk or .RBK names, the backup folder for .reg or .REG
		/// names, and "" for anything else, mixed-case extensions included.
		/// </summary>
		private string getPathForFileType(string fileType)
		{
			string tempStr = "";


			// use to get the type of file
			if (fileType.EndsWith(".rbk") || fileType.EndsWith(".reg") || fileType.EndsWith(".RBK") || fileType.EndsWith(".REG"))
			{
				if(fileType.Split(new char[] {'.'}).Length > 0)
				{
				// Ex: 0.rep.rbk
					tempStr = fileType.Split(new char[] {'.'})[fileType.Split(new char[] {'.'}).Length - 1];
				}
			}

			// Now use to get the directory for the type of file
			if ( tempStr.ToLower() == "rbk")
				return _rollbackDirectory;
			else if (tempStr.ToLower() == "reg")
				return _backupDirectory;
			else 
				return tempStr;
		}

		// change filename with environment
		public string changeFilenameWE(string fileName, string KeyName) // WE == WithEnvironment
		{
			// Turns the backslashes of the first occurrence of KeyName inside fileName into "=".
			// For example, KeyName "HKLM\\Soft\\App" in "HKLM\\Soft\\App.reg" gives
			// "HKLM=Soft=App.reg". A key with no backslash, or one not found in the name, leaves
			// the name unchanged.
			try
			{
				// if this fileName does not have this Key Name
				if (fileName.IndexOf(KeyName) == -1)
					return fileName;

				string [] name = KeyName.Split(new char[] { '\\' });
				int lenArray = name.Length;

				// If no env to change
				if (lenArray == 1)
					return fileName;

				string envChange = "";
				foreach(string aName in name)
					envChange = envChange+aName+"=";

				envChange = envChange.Remove(envChange.Length-1,1);
				
				int a = fileName.IndexOf(KeyName);

				fileName = fileName.Remove(a,KeyName.Length);

				fileName = fileName.Insert(a,envChange);

				return fileName;
			}
			catch( Exception e)
			{
				Console.WriteLine("\n {0}",e.Message);
				// Null input ends up here, and callers then work with an empty name.
				return "";
			}
		}	

		public bool sendFileToWire(string filename, string srcip, string destip)
		{
			// Clears the send history so that IsFileSent cannot be satisfied by an earlier
			// transfer of the same file.
			_ftp.clearHistory();

			// Send the file
			string path = pathName + getPathForFileType(filename);
			string remotePath = path;
			// The local and remote paths are the same relative folder, for example ".\\.\\~RBK\\".
			if (! _fileRemoteTransfer.RcopyFiles("remote", path, remotePath, srcip, destip, filename))
				return false;

			// Get an update on File transfer
			int i = 0;
			// If the file is never reported as sent, the loop ends at i = fileTimeout + 1 after
			// that many two-second sleeps. Success on the last check, at i = fileTimeout, still
			// returns true.
			while (i <= this._fileTimeout && !_ftp.IsFileSent(filename, destip, srcip, remotePath, path))
			{
				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));
				i++;
			}
			if (i > _fileTimeout)
				return false;
			return true;
		}

		
		public bool ifFileReceivedFromWire(string filename, string srcip, string destip)
		{
			// For "a.reg" the path becomes ".\\.\\~REG\\a.reg"; because it contains backslashes,
			// searchFiles adds no prefix.
			string path = pathName + getPathForFileType(filename);

			path += filename;
			ArrayList FileSearchList = searchFiles(path);
			int i = 0;
			// First phase: waits for the file to appear.
			while (i <= this._fileTimeout && FileSearchList.Count == 0)
			{
				FileSearchList = searchFiles(path);
				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));				
				i++;
			}

			bool fileavailable = false;
			// Second phase: the exclusive open with FileShare.None succeeds only once no other
			// process holds the file, which shows the writer has finished. This phase shares the
			// counter i with the first one, so both together get fileTimeout + 1 passes.
			while (i <= this._fileTimeout && !fileavailable)
			{
				try 
				{
					// validate for the file is ready 
					FileStream fs = new FileStream(path,System.IO.FileMode.Open,FileAccess.Read,FileShare.None);
					fileavailable = true;
					fs.Close();
				}
				catch (Exception) 
				{
					fileavailable = false;
					System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));
				} 
				i++;
			}
			

			// If the first phase uses up the whole budget, this phase never runs, and the result
			// is false even if the file has just appeared.
			if ( i > this._fileTimeout && !fileavailable)
			{
				return false;
			}
			return true;
		}
		public bool ReceiveFileFromWire( string filename, string srcip, string destip)
		{
			// Clears the receive history so that IsFileReceived reflects only this request.
			_ftp.clearReceivedHistory();

			// Receive the file
			string path = pathName + getPathForFileType(filename);

			// Received files always land in the backup folder, whatever their extension, while the
			// source folder still follows the extension.
			string localpath = pathName + this.backupDirectory;
			if (!_fileRemoteTransfer.RcopyFiles("local", path, localpath, srcip, destip, filename))
				return false;

			// Get an update on File transfer
			int i = 0;
			// Uses the same poll limit as sendFileToWire: fileTimeout + 1 checks at two-second
			// intervals.
			while (i <= this._fileTimeout && !_ftp.IsFileReceived(filename, destip, srcip, path, localpath))
			{
				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));
				i++;
			}
			if (i > this._fileTimeout)
			{
				return false;
			}
			return true;
		}
	}
}
