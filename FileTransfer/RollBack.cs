/*
 * Manages the directories a transfer uses on disk: temporary directories for each sender, and one
 * rollback directory per destination directory that holds copies of files so the destination can
 * be restored. Two lists track every directory created so that shutDown can remove them, and
 * RollBackTab maps each destination directory to its current rollback directory. rollBackDirectory
 * finds a sender's rollback directory by scanning the disk and refuses while any file starting
 * with '~' is present. Otherwise it replaces the destination's top-level files with the saved
 * copies and deletes the rollback directory. All handling is one level deep: files inside
 * subdirectories are never copied or deleted.
 */
using System;
using System.Collections;
using System.IO;

namespace FileTransfer
{
    //-------< class to manipulate files as directory >----------
    public class RollBack
    {
        //------< manages directories used >---------
        Hashtable RollBackTab;  //---< Hashtable to check if directory is allready there >--------
        ArrayList RollBackDirs; //-------- < Array List to know and monitor what are all the roll back directory created >-----------
        ArrayList TempDirs;  //-------- < Array List to know and monitor temp directory created >--------------

        //------<constructor>-----------------
        public RollBack()
        {
            RollBackTab = new Hashtable();
            RollBackDirs = new ArrayList();
            TempDirs = new ArrayList();
        }

        //------< to complete: if last charecter of the name is not '\' , it appends '\\' >------
        public void completeName(ref string dir)
        {
            // dir must be non-empty; only a trailing backslash is checked for, so a path ending in
            // '/' also gets a backslash added.
            if (dir[dir.Length - 1] != '\\')
                dir = dir + "\\";         //------------ DO NOT alter dir to a file name >---
        }
        //-------< copies entire directory except subdirectores inside it and their file content >-----
        public bool copyDir(string SourceDir, string DestDir)
        {
            try
            {
                completeName(ref SourceDir);
                completeName(ref DestDir);
                // Only files directly inside SourceDir are copied, and subdirectories are skipped.
                // Any error stops the copy and returns false, possibly after some files have
                // already been copied.
                string[] files = Directory.GetFiles(SourceDir, "*.*");
                string[] fname = new string[files.Length];
                int j = 0;
                foreach (string s in files)
                {
                    fname[j] = Path.GetFileName(s);
                    ++j;
                }
                foreach (string s in fname)
                {
                    File.Copy(SourceDir + s, DestDir + s, true); //------< overwrite if already present>------
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        //-------< Delete all files of directory leaving subdirectories in it >-------
        public bool clearDir(string sourceDir)
        {
            try
            {
                // Stops and returns false at the first file that cannot be deleted, leaving the
                // remaining files in place.
                string[] files = Directory.GetFiles(sourceDir, "*.*");
                foreach (string s in files)
                    File.Delete(s);
                return true;
            }
            catch
            {
                return false;
            }
        }
        //------< Deletes an empty directory >---------
        public bool deleteDir(string path)
        {
            try
            {
                // The delete is not recursive: a directory that still holds files or
                // subdirectories throws, which gives false.
                Directory.Delete(path);
                return true;
            }
            catch
            {
                return false;
            }
        }
        //----< strip destination port form ip address for user ease>-------------
        private void stripPort(ref string ip)
        {
            ip = ip.Split(':')[0];
        }
        //--------< Creating a temporary directory if one >-------------
        //--------< directory with same name is prasent clears >---------
        //--------< the directory >----------------------------------
        public string createTempDirectory(string destdir, string ip)
        {
            completeName(ref destdir);
            stripPort(ref ip);
            destdir = destdir + "temp_" + ip;
            if (Directory.Exists(destdir))
            {
                clearDir(destdir);
                // This Directory.Delete is not recursive and is not wrapped in a try, so a
                // leftover subdirectory makes it throw to the caller.
                Directory.Delete(destdir);
            }
            Directory.CreateDirectory(destdir);
            TempDirs.Add(destdir);
            return destdir;
        }
        public void removeTempDirectory(string temp)
        {
            // Unlike in createTempDirectory, failures here are only reported through ignored bool
            // results.
            TempDirs.Remove(temp);
            clearDir(temp);
            deleteDir(temp);
        }

        //--------< Creating a rollback directory >------------
        //---------<  rollback directory has the stuff of >----------
        //---------< rollback file along with hierarchy of versioning>------------
        public string createRollBackDirectory(string destdir, string ip)
        {
            string prevName = destdir;
            // The key is destdir exactly as passed, before any backslash is appended, so "C:\x"
            // and "C:\x\" count as separate keys.
            if (RollBackTab.ContainsKey(destdir)) // only one rollback directory for a directory
            {
                string tDir = (string)RollBackTab[destdir];
                // The earlier rollback directory is emptied and deleted before it is replaced, and
                // it is removed from both records either way.
                clearDir(tDir);
                deleteDir(tDir);
                RollBackDirs.Remove(tDir);
                RollBackTab.Remove(destdir);
            }
            //------< create a new one >---------
            completeName(ref destdir);
            DateTime tcur = DateTime.Now;
            string day = tcur.Day.ToString();
            string month = tcur.Month.ToString();
            string year = tcur.Year.ToString();
            string hour = tcur.Hour.ToString();
            string min = tcur.Minute.ToString();
            string sec = tcur.Second.ToString();
            string temp = month + "." + day + "." + year + "_" + hour + "." + min + "." + sec;
            stripPort(ref ip); // remove port num 
            destdir = destdir + "RollBack_" + ip + "_" + temp;
            RollBackTab.Add(prevName, destdir);
            RollBackDirs.Add(destdir);
            Directory.CreateDirectory(destdir);
            return destdir;
        }
        public bool testRollBackDirectory(string dirname, string ip, ref string rdirname)
        {
            // Scans the disk rather than RollBackTab, so rollback folders left by earlier runs are
            // found too; the first folder whose second '_'-separated part equals the address is
            // used.
            string[] files = Directory.GetDirectories(dirname, "RollBack*");
            string name = null;
            foreach (string s in files)
            {
                name = Path.GetFileName(s);
                // rdirname is overwritten for every candidate, so when the method returns false it
                // holds the last folder examined. Every folder name must contain a '_' after the
                // prefix for names[1] to exist.
                rdirname = s;
                string[] names = name.Split('_');
                stripPort(ref ip);
                if (names[1].CompareTo(ip) == 0)
                    return true;
            }
            return false;
        }
        public bool check_temp_files(string dirname, ref string status)
        {
            string[] files = Directory.GetFiles(dirname);           
            foreach(string s in files)
            {
                string name = Path.GetFileName(s);
                // A leading '~' is taken to mean the file is still open in another program; the
                // first such file ends the check.
                if ( name[0] == '~')
                {
                    status = name + " is open in " + dirname;
                    return false;
                }
            }
            return true;
        }
        public bool rollBackDirectory(string dirname, string ip, ref string status)
        {
            string rdirname = null;
            if (testRollBackDirectory(dirname, ip, ref rdirname))
            {
                // Both directories are checked before anything is changed, so a refusal leaves
                // both as they were.
                if (!check_temp_files(rdirname, ref status) || !check_temp_files(dirname, ref status))
                    return false;
                // The steps run in order and && stops at the first failure: empty the destination,
                // copy the saved files back, then empty and remove the rollback folder. A failed
                // copy therefore leaves the destination partly or fully empty.
                if (clearDir(dirname) && copyDir(rdirname, dirname) && clearDir(rdirname) && deleteDir(rdirname))
                {
                    RollBackDirs.Remove(rdirname);
                    // The RollBackTab entry is removed only if dirname matches exactly the string
                    // given to createRollBackDirectory.
                    RollBackTab.Remove(dirname);
                    status = "";
                    return true;
                }        
                else
                    return false;
            }
            else
            {
                status = "\n RollBack Request denied " ;
                return false;
            }
            
        }
        public void shutDown()
        {
            IEnumerator iq = RollBackDirs.GetEnumerator();
            while (iq.MoveNext())
            {
                string hfile = iq.Current.ToString();
                // A directory is deleted only when all its files were cleared; any directory that
                // fails stays on disk, although the lists are still cleared below.
                if (clearDir(hfile))
                    deleteDir(hfile);
            }

            IEnumerator iq1 = TempDirs.GetEnumerator();
            while (iq1.MoveNext())
            {
                string hfile = iq1.Current.ToString();
                if (clearDir(hfile))
                    deleteDir(hfile);
            }
            TempDirs.Clear();
            RollBackDirs.Clear();
            RollBackTab.Clear();
        }
        public void display()
        {
            Console.WriteLine("\n Rollback Directories on the machine ");
            for (IDictionaryEnumerator i = RollBackTab.GetEnumerator(); i.MoveNext(); )
            {
                Console.Write("\nDirectory Name ");
                Console.Write(" {0} \n", i.Key.ToString());
                Console.Write("\nRollBack Directory ");
                Console.Write(" {0} \n", i.Value.ToString());
            }
            Console.WriteLine("\n Temporary Directories on the machine ");
            for (IEnumerator j = TempDirs.GetEnumerator(); j.MoveNext();)
            {
                Console.Write("\nDirectory Name ");
                Console.Write(" {0} \n", j.Current.ToString());
            }
        }


    }
}
