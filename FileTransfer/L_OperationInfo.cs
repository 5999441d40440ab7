/*
 * Holds the bookkeeping for one transfer operation: the destination address, the object and
 * operation types, the files still pending and those finished, a remaining-chunk counter for each
 * file, and the temporary and destination directories. A receiver registers each file's chunk
 * count with RecordChunk and calls markchunk for every chunk that arrives until it reports
 * completion. It then calls markfile, which reports when no pending file names remain.
 */
using System;
using System.Collections;

namespace FileTransfer
{
    /////////////////////////////////////////////////////////////
    //class to record operation info
    /////////////////////////////////////////////////////////////
    public class L_OperationInfo
    {
        private string destIp;
        private int FileCount;
        private bool Status;
        private string ObjType;
        private string OperationType;
        /// <summary>
        /// _filenames holds pending names and _filestatus holds completed ones; markfile moves
        /// names from the first list to the second.
        /// </summary>
        private ArrayList _filenames = new ArrayList();
        private ArrayList _filestatus = new ArrayList();
        private string Temp_dir = "";
        private string Dest_dir = "";
        /// <summary>
        /// Maps each file name to the number of chunks still expected, stored as boxed ints.
        /// </summary>
        private Hashtable chunkTab = new Hashtable();
        //------------< Constructors >--------------
        public L_OperationInfo()
        {
            destIp = "";
            FileCount = -1;
            Status = false;
            ObjType = "";
            OperationType = "";
        }
        public L_OperationInfo(string destip, string objtype)
        {
            // Only destIp and ObjType are set here, so FileCount stays 0 and OperationType stays
            // null.
            destIp = destip;
            ObjType = "rollback";
        }
        public L_OperationInfo(string destip, int filecount, string[] filenames, string objtype, string optype)
        {
            destIp = destip;
            FileCount = filecount;
            ObjType = objtype;
            OperationType = optype;
            // filenames must not be null; duplicate names are kept as separate pending entries.
            foreach (string fnm in filenames)
                _filenames.Add(fnm);
            Status = false;
        }
        //-------------< Destination Ip >----------------
        public string getDestIp()
        {
            return destIp;
        }
        //--------------< save file count >------------------------
        public void setFileCount(int filecount)
        {
            FileCount = filecount;
        }

        //-------------< checks if last chunk is completed and mark >---------
        public bool markchunk(string filename)
        {
            if (filename == "") 
                return false;
            // Returns true exactly once, on the call that takes the counter from 1 to 0. After
            // RecordChunk("a", 3) the calls give false, false, true, and later calls give false
            // without going below 0.
            if (!chunkTab.Contains(filename))
                return false;
            int key = (int)chunkTab[filename];
            if (key < 1)
                return false;
            chunkTab[filename] = key - 1;
            if (key - 1 == 0)
                return true;
            else
                return false;
        }
        //------< mark file by removing the filename from the filenames array and put it in file status array >---
        public bool markfile(string filename)
        {
            // A name that is not pending is still added to the completed list; when a name appears
            // more than once, only its first copy is removed.
            _filenames.Remove(filename);
            _filestatus.Add(filename);
            if (_filenames.Count == 0)
                return true;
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

        //--------------< Record chunk count of a file >------
        public void RecordChunk(string filename, int count)
        {
            // Hashtable.Add throws ArgumentException if the file name has already been recorded.
            chunkTab.Add(filename, count);
        }
        public int getChunkStatus(string filename)
        {
            // Returns the number of chunks still expected, or -1 for an unknown name.
            if (chunkTab.Contains(filename))
                return (int)chunkTab[filename];
            else
                return -1;
        }
        public void RecordDestDir(string destdir)
        {
            Dest_dir = destdir;
        }
        public string getDestDir()
        {
            return Dest_dir;
        }
        public string getOperationType()
        {
            return OperationType;
        }
        public string getObjectType()
        {

            return ObjType;
        }
    }
}
