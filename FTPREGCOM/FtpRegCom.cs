/*
 * Records file transfers in two process-wide tables, one for sent files and one for received
 * files, each keyed by the transfer's source and destination addresses, paths and file name.
 * FileSent and FileReceived add or replace a record. IsFileSent and IsFileReceived check for a
 * record and remove it on a hit, so each recorded transfer answers true only once. Each table is
 * guarded by locking on the table itself, and each clear method empties one table.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace FTPREGCOM
{
    public class FtpRegCom
    { 
        /// <summary>
        /// These tables are static, so all instances share them; they are made once, so a new
        /// instance keeps the history and the lock objects of the others.
        /// </summary>
        private static Hashtable _fileTransferedTable = new Hashtable();
        private static Hashtable _fileReceivedTable = new Hashtable();
        /// <summary>
        /// Holds the five values of one transfer and is stored as the table value under the key
        /// built from them.
        /// </summary>
        public struct fileEntry
        {
            public string filename;
            public string destIP;
            public string destPath;
            public string sourceIP;
            public string sourcePath;
        }
        public FtpRegCom()
        {
        }

        /// <summary>
        /// Arguments come in the order filename, destIP, srcIP, destPath, srcPath, but the key
        /// joins them as srcIP, srcPath, destIP, destPath, filename with nothing between. For
        /// example, "hostA", "/out/", "hostB", "/in/" and "a.txt" give the key
        /// "hostA/out/hostB/in/a.txt", and IsFileSent must build the same string to match it.
        /// </summary>
        public void FileSent(string filename,string destIP,string srcIP,string destPath,string srcPath)
        {
            lock(_fileTransferedTable)
            {
                try
                {
                    fileEntry fEntry = new fileEntry();
                    fEntry.filename = filename;
                    fEntry.destIP = destIP;
                    fEntry.destPath = destPath;
                    fEntry.sourceIP = srcIP;
                    fEntry.sourcePath = srcPath;
                    // The old entry is removed first so that a repeated send replaces its record,
                    // because Hashtable.Add throws when the key already exists.
                    if(_fileTransferedTable.ContainsKey(srcIP+srcPath+destIP+destPath+filename))
                        _fileTransferedTable.Remove(srcIP + srcPath + destIP + destPath + filename);
                    _fileTransferedTable.Add(srcIP + srcPath + destIP + destPath + filename,fEntry);
                }
                catch(Exception ex)
                {
                    // The exception is only written to the console and then swallowed, so the
                    // caller gets no sign that the record was not stored.
                    Console.WriteLine("\n {0}",ex.Message);
                }
            }            
        }
        /// <summary>
        /// Works like FileSent but on the received table, which has its own lock, so recording a
        /// receive never waits on a send.
        /// </summary>
        public void FileReceived(string filename,string destIP,string srcIP,string destPath,string srcPath)
        {
            lock(_fileReceivedTable)
            {
                try
                {
                    fileEntry fEntry = new fileEntry();
                    fEntry.filename = filename;
                    fEntry.destIP = destIP;
                    fEntry.destPath = destPath;
                    fEntry.sourceIP = srcIP;
                    fEntry.sourcePath = srcPath;
                    if(_fileReceivedTable.ContainsKey(srcIP+srcPath+destIP+destPath+filename))
                        _fileReceivedTable.Remove(srcIP + srcPath + destIP + destPath + filename);
                    _fileReceivedTable.Add(srcIP + srcPath + destIP + destPath + filename,fEntry);
                }
                catch(Exception ex)
                {
                    Console.WriteLine("\n {0}",ex.Message);
                }
            }
        }
        public bool IsFileSent(string filename,string destIP,string srcIP,string destPath,string srcPath)
        {
            bool retVal = false;
            lock(_fileTransferedTable)
            {
                try
                {
                    // A hit removes the record, so the check consumes it: a second call with the
                    // same arguments returns false until FileSent records the transfer again.
                    if(_fileTransferedTable.ContainsKey(srcIP+srcPath+destIP+destPath+filename))
                    {
                        _fileTransferedTable.Remove(srcIP + srcPath + destIP + destPath + filename);
                        retVal = true;
                    }
                    else
                        retVal = false;    
                }
                catch(Exception ex)
                {
                    Console.WriteLine(" \n {0}",ex.Message);
                    // After an exception the result is false, the same as when no record is found.
                    retVal = false;
                }
            }
            return retVal;
        }
        public bool IsFileReceived(string filename,string destIP,string srcIP,string destPath,string srcPath)
        {
            bool retVal = false;
            lock(_fileReceivedTable)
            {
                try
                {
                    // Consumes the received record on a hit, just as IsFileSent does for sent
                    // records.
                    if(_fileReceivedTable.ContainsKey(srcIP+srcPath+destIP+destPath+filename))
                    {
                        _fileReceivedTable.Remove(srcIP + srcPath + destIP + destPath + filename);
                        retVal = true;
                    }
                    else
                        retVal = false;    
                }
                catch(Exception ex)
                {
                    Console.WriteLine(" \n {0}",ex.Message);
                    retVal = false;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Empties only the sent table, waiting for any FileSent or IsFileSent that holds its lock.
        /// </summary>
        public void clearHistory()
        {
            lock(_fileTransferedTable)
            {
                _fileTransferedTable.Clear();
            }
        }
        /// <summary>
        /// Empties only the received table and leaves the sent history untouched.
        /// </summary>
        public void clearReceivedHistory()
        {
            lock(_fileReceivedTable)
            {
                _fileReceivedTable.Clear();
            }
        }
    }
}
