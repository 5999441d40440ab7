/*
 * Receives a file as a series of base64 text chunks and appends each decoded chunk to a file under
 * a given directory. recvFile drives the path: ConvertAndWrite opens the target through
 * OpenForWrite, decodes the chunk and appends the bytes, and on success setLastWriteTime stamps
 * the file with the supplied time. OpenForWrite first rejects any file name that resolves outside
 * the directory, then retries an exclusive open. Failed opens raise a counter that is never reset,
 * so NumFailures totals them over the object's life.
 */
using System;
using System.IO;

namespace FileTransfer
{
	////////////////////////////////////////////////////////////////
	///
	/// FileRecv class provides service to recieve and store files
	///
	////////////////////////////////////////////////////////////////

	public class FileRecv
	{
		/// <summary>
		/// Sets how many times an open is tried, _SleepMilliSecs apart; with the defaults a locked
		/// file is retried for about 50 × 50 = 2500 ms before the open fails.
		/// </summary>
		int _NumAttempts = 50;
		int _NumFails = 0;
		int _SleepMilliSecs = 50;

		private string FileName = "";
		private string DirName = "";
		private string fullName = "";
		private FileStream fs = null;

		public FileRecv( )
		{  }
		/////////////////////////////////////////////////////////////////
        //
        //Construct file
        //
        public FileRecv(string dirname, string filename)
        {
            FileName = filename;
            DirName = dirname;
            // dirname must be non-empty. A backslash is added only when missing, so "C:\in" and
            // "C:\in\" both give "C:\in\name"; DirName keeps the form that was passed in.
            if (dirname[dirname.Length - 1] != '\\')
                dirname += "\\";
            fullName = dirname + filename;
        }
        /////////////////////////////////////////////////////////////////
        //
        //Open file for write
        //
		bool OpenForWrite()
		{
			bool success = false;
			// The directory check runs before any open, and a rejected name counts as a failure
			// just like a locked file.
			if (!IsWithinDir())
			{
				_NumFails++;
				return false;
			}
			// With NumAttempts at 0 or below the loop never runs and the open fails.
			for(int i=0; i < _NumAttempts; ++i)
			{
				try
				{
                    // Append creates a missing file and starts at its end, so successive chunks
                    // build up in arrival order; FileShare.None makes any concurrent open fail,
                    // and a failed open is retried here.
                    fs = File.Open(fullName, FileMode.Append, FileAccess.Write, FileShare.None);
					success = true;
				}
				catch(Exception)
				{
					System.Threading.Thread.Sleep(_SleepMilliSecs);
					success = false;
					continue;
				}
				break;
			}
			if(!success)
				_NumFails++;
			return success;
		}
        /////////////////////////////////////////////////////////////////
        //
        //Check that the file path lies inside the directory
        //
        private bool IsWithinDir()
        {
            try
            {
                string baseDir = DirName;
                if (baseDir[baseDir.Length - 1] != '\\')
                    baseDir += "\\";
                // The separator is added again after GetFullPath so that "C:\in" cannot match a
                // sibling such as "C:\inbox\x".
                baseDir = Path.GetFullPath(baseDir);
                if (baseDir[baseDir.Length - 1] != Path.DirectorySeparatorChar)
                    baseDir += Path.DirectorySeparatorChar;
                string target = Path.GetFullPath(fullName);
                // The target must be strictly longer than the base, so the directory itself fails
                // the check. For example, base "C:\in\" with name "..\out.txt" resolves to
                // "C:\out.txt" and is rejected.
                return target.Length > baseDir.Length &&
                    target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any path error, such as invalid characters or an empty DirName, is treated as
                // outside the directory.
                return false;
            }
        }
        /////////////////////////////////////////////////////////////////
        //
        //Set last write time 
        //
        private void setLastWriteTime(string time)
        {
            if (!IsWithinDir())
                return;
            FileInfo fi = new FileInfo(fullName);
            // Convert.ToDateTime parses with the current culture and throws on an unreadable
            // string; recvFile then returns 0 even though the chunk has already been written.
            fi.LastWriteTime = Convert.ToDateTime(time);
        }
        /////////////////////////////////////////////////////////////////
        //
        //recieve file
        //
        public int recvFile(string fileData, string time)
        {
            try
            {
                // Returns 1 only when decoding, writing and the time stamp all succeed; any
                // exception becomes 0.
                if (ConvertAndWrite(fileData))
                {
                    setLastWriteTime(time);
                    return 1;
                }
                else
                    return 0;
            }
            catch
            {
                return 0;
            }       
        }
        /////////////////////////////////////////////////////////////////
        //
        //convert from base 64 format and write
        //
		public bool ConvertAndWrite(string Encodedbinary)
		{
			// The file is opened before the null test, so a null argument still goes through a
			// retried open, and the else branch closes that stream.
			if(OpenForWrite() && Encodedbinary != null)
			{
				try
				{
					// Invalid base64 throws FormatException here while the file is open; finally
					// closes the file and the exception passes to the caller.
					byte[] outVal = Convert.FromBase64String(Encodedbinary);
					fs.Seek(fs.Length, SeekOrigin.Begin);
					fs.Write(outVal,0,outVal.Length);
					fs.Flush();
				}
				finally
				{
					fs.Close();
				}
			}
			else
			{
				if (fs != null)
					fs.Close();
				return false;
			}
			return true;
		}
        /////////////////////////////////////////////////////////////////
        //
        //Properties
        //
		public int NumAttempts
		{
			get{ return _NumAttempts;}
			set{_NumAttempts = value;}
		}
		public int NumFailures
		{
			get{ return _NumFails;}
		}
		public int SleepMilliSecs
		{
			get{ return _SleepMilliSecs;}
			set{ _SleepMilliSecs = value;}
		}
		/////////////////////////////////////////////////////////////////
	}
}//end of namespace
