/*
 * Supplies the values a peer reports about itself. These are its address with a port and, for a
 * folder, its subfolder names, its file details, a chosen subset of those files, whether a
 * rollback directory exists, and the local clock.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using ReportingMessageRef;
using FileTransfer;

namespace P2PCS
{
    /// <summary>
    /// Gives this peer's address as the "ip:port" string that messages carry.
    /// </summary>
    public class Reporting
    {
        public string getLocalIP(int port)
        {
            IPAddress[] addr = Dns.GetHostByName(Dns.GetHostName()).AddressList;
            if (addr.Length != 1)
                return "";
            return addr[0].ToString() + ":" + port;
        }
    }

    /// <summary>
    /// Reads this peer's folders for the file reports that recvThread sends and compares.
    /// </summary>
    public class fileReporting
    {
        public ArrayList getSubDirLocal(string path)
        {
            ArrayList subdirs = new ArrayList();
            foreach (string dir in Directory.GetDirectories(path))
                subdirs.Add(Path.GetFileName(dir));
            return subdirs;
        }

        public ArrayList getFilesLocal(string path)
        {
            ArrayList files = new ArrayList();
            foreach (string file in Directory.GetFiles(path))
            {
                // Each entry records the file's name without its folder, its last write time and
                // its length in bytes.
                FileInfo fi = new FileInfo(file);
                File_Info info = new File_Info();
                info.setName(fi.Name);
                info.setDateTime(fi.LastWriteTime);
                info.setSize(fi.Length);
                files.Add(info);
            }
            return files;
        }

        public ArrayList getSelectedFilesLocal(string path, ArrayList names)
        {
            return getSelectedFilesRemote(getFilesLocal(path), names);
        }

        /// <summary>
        /// Keeps the entries whose name is in names by exact, case-sensitive match; null for either
        /// list gives an empty list.
        /// </summary>
        public ArrayList getSelectedFilesRemote(ArrayList dirInfo, ArrayList names)
        {
            ArrayList selected = new ArrayList();
            if (dirInfo != null && names != null)
                foreach (File_Info info in dirInfo)
                    if (names.Contains(info.getName()))
                        selected.Add(info);
            return selected;
        }

        public bool RollBackDirPresent(string path, string ip)
        {
            string rollbackDir = null;
            // The directory that is found is discarded; only whether it exists is returned.
            return new RollBack().testRollBackDirectory(path, ip, ref rollbackDir);
        }

        public DateTime getLocalSystemTime()
        {
            return DateTime.Now;
        }
    }
}
