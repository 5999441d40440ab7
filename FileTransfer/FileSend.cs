/*
 * Reads a file in fixed 1 MiB chunks and hands each chunk, base64-encoded, to a message object
 * together with the file's last write time. A caller first asks getNoChunks how many chunks exist,
 * then calls sendFile once for each chunk index. Each call opens the file exclusively through
 * OpenForRead with retries, reads one chunk in readAndConvert and closes it again, so no stream
 * stays open between calls. NumFailures reflects only the most recent read, because readAndConvert
 * resets it.
 */
using System;
using System.IO;

namespace FileTransfer
{
	////////////////////////////////////////////////////////////////
	///
	/// FileSend class provides service to read and send files
	///
	////////////////////////////////////////////////////////////////

	public class FileSend
	{
		int _NumAttempts = 50;
		int _NumFails= 0;
		int _SleepMilliSecs = 50;

		private string FileName = "";
		private string DirName = "";
		private string fullName = "";
		/// <summary>
		/// Each chunk is 1048576 bytes, that is 1 MiB; getNoChunks and readAndConvert both depend
		/// on this value.
		/// </summary>
		private long chunksize = 1048576;
		private FileStream fs = null;

		public FileSend()
		{  }
		//////////////////////////////////////////////////
        //construct File
		public FileSend(string dirname, string filename)
		{
			FileName = filename;
			DirName = dirname;
			// dirname must be non-empty; a backslash is appended only when it is missing.
			if(dirname[dirname.Length-1] != '\\')
				dirname += "\\";
			fullName = dirname + filename;
		}
        /////////////////////////////////////////////////////////////////
        
        //Get № of chunks of transfer
        //
		public int getNoChunks()
		{
            try
            {
                // Opens with FileShare.Read and no retry, so a file that another writer holds open
                // returns -1 at once.
                fs = File.Open(fullName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception)
            {
                return -1;
            }
			int num_chunks;
			// Ceiling division: a 2,621,440-byte file has 2 full chunks plus a remainder, giving
			// 3; an empty file gives 0.
			if(fs.Length % chunksize == 0)
				num_chunks = (int)(fs.Length /chunksize);
			else
				num_chunks = (int)(fs.Length /chunksize+1);
			fs.Close();
			return num_chunks;
		}
        /////////////////////////////////////////////////////////////////
        //
        //Open file to read
        //
        bool OpenForRead()
        {
            bool success = false;
            for (int i = 0; i < _NumAttempts; ++i)
            {
                try
                {
                    // FileShare.None blocks other opens during the read; while another process
                    // holds the file, the open is retried NumAttempts times, SleepMilliSecs apart.
                    fs = File.Open(fullName, FileMode.Open, FileAccess.Read, FileShare.None);
                    success = true;
                }
                catch (Exception)
                {
                    System.Threading.Thread.Sleep(_SleepMilliSecs);
                    success = false;
                    continue;
                }
                break;
            }
            if (!success)
                _NumFails++;
            return success;
        }
        /////////////////////////////////////////////////////////////////
        //
        //Get last write time of file 
        //
        string getCreationTime()
        {
            FileInfo fi = new FileInfo(fullName);
            // The time is formatted in the current culture's default form, so Convert.ToDateTime
            // parses it back only under a compatible culture.
            return fi.LastWriteTime.ToString();
        }

        /////////////////////////////////////////////////////////////////
        //
        //Read and Convert to base 64 format
        //
        public string readAndConvert(int num)
		{
			_NumFails = 0;
			if(OpenForRead())
			{
				long size;
				// The chunk size is the smaller of chunksize and the bytes left after num full
				// chunks; for the 2,621,440-byte file, num 2 leaves 524,288 bytes. An index past
				// the end makes size negative, and allocating the buffer then throws.
				if((fs.Length - (num* chunksize))< chunksize)
					size = (fs.Length - (num* chunksize));
				else
					size = chunksize;
				try
				{
					byte[] buffer = new byte[size];
					fs.Seek(num * chunksize, SeekOrigin.Begin);
					fs.Read(buffer, 0, (int)size);
					// Only size bytes are encoded; a zero-byte chunk, such as index 0 of an empty
					// file, gives "", which sendFile treats as failure.
					return Convert.ToBase64String(buffer, 0, (int)size);
				}
				finally
				{
					fs.Close();
				}
			}
			else
				return "";
		}
        /////////////////////////////////////////////////////////////////
        //
        //method to send file
        //
        public int sendFile(FileMessageRef.FileMessage ftrans, int num)
        {
           try
           {
                string encode = readAndConvert(num);
                // An empty string means the open failed or the chunk held no bytes; ftrans is left
                // untouched in that case.
                if (encode == "")
                    return 0;
                ftrans.setFileData(encode);
                ftrans.setTime(getCreationTime());
                return 1;
           }
           catch
           {
               // Exceptions from reading the file or from calls on ftrans all become 0.
               return 0;
           }
        }
        ///////////////////////////////////////////////////////////////////
        //
        //Properties
        //
        public int NumAttempts
        {
            get { return _NumAttempts; }
            set { _NumAttempts = value; }
        }
        public int NumFailures
		{
			get{ return _NumFails;}
		}
        public int SleepMilliSecs
        {
            get { return _SleepMilliSecs; }
            set { _SleepMilliSecs = value; }
        }
	}
}//end of namespace
