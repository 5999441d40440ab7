using System;
using System.Collections;

namespace FileTransfer
{
    //------< this class is used to record the operation information >------------------
    public class R_OperationInfo
    {
        //-------- Only files corresponding to one directory are stored as below , hence only one directory path is needed-------
        //-------- access of any file can be found as temppath+filename ------------
        //--------- and destpath+filename (only after sucessfull transfer ) -----------
        private string Dest_dir;
        private string Temp_dir;
        private string SrcIp;
        private int FileCount;
        private string OperationType;
        private ArrayList _filenames = new ArrayList();
        private Hashtable chunkTab = new Hashtable();
        private bool Status = true;

        public R_OperationInfo()
        {
            FileCount = -1;
            OperationType = "";
            Status = true; // assumed sucessfull 
        }
        public R_OperationInfo(string srcip, string destdir, int filecount, string operationtype)
        {
            SrcIp = srcip;
            Dest_dir = destdir;
            FileCount = filecount;
            OperationType = operationtype;
            Status = true;
        }
        public string getOperationType()
        {
            return OperationType;
        }
        //---------- < checks the file status >------------------
        public bool RecordFileInfo(string filename)
        {
            if (_filenames.Contains(filename))
                return false; //barging case  
            else
                if (chunkTab.Contains(filename))
                {
                    if ((int)chunkTab[filename] == 0) // if all the chunks are completed check for sucessfull transfer 
                    {
                        _filenames.Add(filename);
                        chunkTab.Remove(filename);
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
        }
        //-------------< record a temp but do nott save it into queue      >-------
        public void RecordTempDir(string tempdir)
        {
            Temp_dir = tempdir;
        }
        public string getTempDir()
        {
            return Temp_dir;
        }
        //--------------< Record Destination Dir path >------
        //---------------< the file is moved to the destination directory as recoreded here >---
        public void RecordDestDir(string destdir)
        {
            Dest_dir = destdir;
        }
        public string getDestDir()
        {
            return Dest_dir;
        }
        //------< set and get source ip >------
        public void RecordSourceIp(string srcip)
        {
            SrcIp = srcip;
        }
        public string getSourceIp()
        {
            return SrcIp;
        }
        //------<checks if all files are sent succesfully >------
        public bool CheckAllfiles()
        {
            if (_filenames.Count == FileCount)
                return true;
            else
                return false;
        }
        //--------< records the chunk for each file >---------------
        //--------< note if the chunk is already present the remaining >----------
        //--------< chunk count is decremented, zero indicating all chunks are transferred >------------
        public void RecordChunk(string filename, int chunk)
        {
            if(chunkTab.Contains(filename))
            {
                int count=(int)chunkTab[filename];
                count --;
                chunkTab[filename]=count;
            }
            else
            {
                chunkTab.Add(filename, chunk - 1);
            }
        }
        public string getRemoteIP()
        {
            return SrcIp;
        }
        ~R_OperationInfo()
        {
        }
        //--------< gets and sets status >-----
        public bool getStatus()
        {
            return Status;
        }
        public void setStatus(bool val)
        {
            Status = val;
        }
    }
}
