using System.Collections;
namespace FileTransfer
{
	/// <summary>
	/// Summary description for R_OperationInfo.
	/// </summary>

	/* This class stores info about remote 
	 * operations on local machine
	 * 
	 * 
	 */
	public class R_OperationInfo
	{
		/* These hastables store file name as the 
		 * key and the index of the number.
		 * 
		 * The number represents the number of chunks
		 * already received  and the total number of chunks
		 * so when the number of chunks recieved becomes
		 * equal to the total number of chunks that file is complete
		 * 
		 */
		//hash table storing the counter for file name
		private Hashtable counter = null;
		//hash table storing the total number of chunks
		private Hashtable chunk = null;		 

		private string recordFile = "Log.txt";

		//total number of files which constitute the operation
		private int filecount = 0;

		//IP address of machine which 
		//made the request for file transfer or file match
		private string remoteIp = "";
		
		//directory where files have to be copied to
		private string destDir = "";
		
		//a temperory directory where files will be recieved
		private string tempDir = "";

		//to store the operation type
		private string operationType = "";

		//status to indicate if this R_OperationInfo is terminally
		//valid. Initially set to true and when an error arises turned
		//false,this check is necessary so that error does not lead
		//to sending of completion happily ACK.
		private bool validop = true;
	
		public R_OperationInfo(string ip,string dDir,int fCount,string opType)
		{
			
			//initalise class variables
			remoteIp = ip;
			destDir = dDir;
			filecount = fCount;
			operationType = opType;

			//create two hash table one to store the number of chunks
			//received ,called counter and the second stores total no of chunks
			counter = new Hashtable();
			chunk =   new Hashtable();	

			validop = true;
					
		}


		~R_OperationInfo()
		{


		}
		
		/* This method records the file chunk arrival
		 * all chunks sent will arrive in sequence
		 * so no special tracking of chunks is needed
		 * the ones that did not arrive will be be in the temp
		 * folder and will be removed later
		 */
		public void RecordChunk(string filename,int chunkno)
		{
			//check wether recording has begun for
			//this file
			if(chunk.ContainsKey(filename) == false)
			{
				//add the key with a value chunk no
				chunk.Add(filename,chunkno);

				//add the key with a counter value of 1
				counter.Add(filename,1);

			}
		}
		
		//This method records individual file arrival and increments count
		public bool RecordFileInfo(string filename)
		{
				if(counter.ContainsKey(filename))
				{
					//increment count
					counter[filename] = (int)counter[filename] + 1;
					
					//check if the file is complete
					//by chcking the counter with chunks
					//for completion

					if((int)counter[filename] == (int)chunk[filename])
					{
						//do this so that if a file of same
						//filename comes as a match request
						//it does not symbolise its completion
						//note : remove only the counter after insuring
						//that the file is complete
						
						//remove the key from the counter table
						counter.Remove(filename);
						
						//return that then file is complete
						return true;			
					}
				}
			return false;
		}

		//this method records the name of temperory dir
		public void RecordTempDir(string tdir)
		{
			tempDir = tdir;
		}
		
		//checks wether all files constituting the operation have recieved
		//checks the filecount with the counter hashtable
		public bool CheckAllfiles()
		{
			// if counter reaches the file count then all files for the operation have completed
			if(counter.Count == 0)
			{
				return true;
			}
			return false;
		}
		
		//getters
		public string getDestDir()
		{
			return destDir;
		}
		public string getRemoteIP()
		{
			return remoteIp;
		}
		public string getTempDir()
		{
			return tempDir;
		}
		public string getOperationType()
		{
			return operationType;
		}
		public bool getStatus()
		{
			return validop;
		}
		public void setStatus(bool value)
		{
			validop = value;
		}
		
	}
}
