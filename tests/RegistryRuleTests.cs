/*
 * Exercises the registry parts against this process's real current-user registry. It covers the
 * rule checks in Backup and Rollback, rollback files kept under the ~RBK and ~RBKLOCAL folders of
 * the working directory, whole-file reads and writes, single-value and file-driven matches in
 * RegistryEditing, the reports the shared registry part posts to the queue, and hive's save and
 * restore of a key tree. All tests share one CRegistryFileHandler built with two nulls. The
 * collection attribute makes these tests run one after another with the other classes of that
 * collection.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Win32;
using RegistryInterface;
using ReportingMessageRef;
using Xunit;

namespace P2PCS.Tests
{
    [Collection("parts")]
    public class RegistryRuleTests
    {
        /// <summary>
        /// The first address the host name resolves to; the rules compare message ends with it, so
        /// a message from or to this value counts as this machine.
        /// </summary>
        static readonly string localIP = Dns.GetHostByName(Dns.GetHostName()).AddressList[0].ToString();
        readonly CRegistryFileHandler files = new CRegistryFileHandler(null, null);

        /// <summary>
        /// Every message carries operation id 5 and the current-user Software key; tests change the
        /// type, file name or key afterwards as each case needs.
        /// </summary>
        static RegistryMessage message(RegEnumMsg type, string source, string destination)
        {
            RegistryMessage msg = new RegistryMessage();
            msg.messageType = type;
            msg.sourceIP = source;
            msg.destinationIP = destination;
            msg.operationID = "5";
            msg.regkeyObject.keyName = "HKEY_CURRENT_USER\\Software";
            return msg;
        }

        [Fact]
        public void BackupRefusesWrongKindsUnknownOperationsAndOneMachineAtBothEnds()
        {
            CRegistryBackup backup = new CRegistryBackup(files, new CRegistryRollback(files));
            // A match request is not a kind Backup takes, so it fails on the validity check before
            // any address is looked at.
            RegistryMessage msg = message(RegEnumMsg.MATCH_REQUEST, localIP, "10.9.9.9");
            Assert.False(backup.Backup("HKEY_CURRENT_USER\\Software", "10.9.9.9", ref msg));
            Assert.Equal("CheckMessageValidity returns false in backup/restore", msg.errorText);

            msg = message(RegEnumMsg.BACKUP_REPLY, "10.9.9.9", localIP);
            // The file name joins source, key (with '=' where the path has backslashes),
            // destination and operation id with '~'; this reply is for an operation this side
            // never started, so it is refused with the reply error type.
            msg.fileName = "10.9.9.9~HKEY_CURRENT_USER=Software~" + localIP + "~5.reg";
            Assert.False(backup.Backup("HKEY_CURRENT_USER\\Software", localIP, ref msg));
            Assert.Equal(RegEnumErr.BACKUP_REPLY_ERROR, msg.errorMsgType);

            // The source has only three dot-separated parts, so the address check rejects it.
            msg = message(RegEnumMsg.BACKUP_REQUEST, "10.9.9", "10.9.9.9");
            Assert.False(backup.Backup("HKEY_CURRENT_USER\\Software", "10.9.9.9", ref msg));
            Assert.Equal("Either Invalid source or destination IP in Backup/restore", msg.errorText);

            msg = message(RegEnumMsg.BACKUP_REQUEST, localIP, localIP);
            Assert.False(backup.Backup("HKEY_CURRENT_USER\\Software", localIP, ref msg));
            Assert.Equal("source or destination IP are same in backup/restore , what's this", msg.errorText);

            // With a valid kind, two different well-formed addresses and this machine as source,
            // every check passes.
            msg = message(RegEnumMsg.BACKUP_REQUEST, localIP, "10.9.9.9");
            Assert.True(backup.Backup("HKEY_CURRENT_USER\\Software", "10.9.9.9", ref msg));
        }

        [Fact]
        public void RollbackRefusesWrongKindsUnknownOperationsAndOneMachineAtBothEnds()
        {
            CRegistryRollback rollback = new CRegistryRollback(files);
            // A backup request is not a kind Rollback takes.
            RegistryMessage msg = message(RegEnumMsg.BACKUP_REQUEST, localIP, "10.9.9.9");
            Assert.False(rollback.Rollback("HKEY_CURRENT_USER\\Software", "10.9.9.9", ref msg));
            Assert.Equal("CheckMessageValidity returns false in rollback", msg.errorText);

            // As with Backup, a reply for an operation never requested is refused with the
            // rollback reply error.
            msg = message(RegEnumMsg.ROLLBACK_REPLY, "10.9.9.9", localIP);
            Assert.False(rollback.Rollback("HKEY_CURRENT_USER\\Software", localIP, ref msg));
            Assert.Equal(RegEnumErr.ROLLBACK_REPLY_ERROR, msg.errorMsgType);

            msg = message(RegEnumMsg.ROLLBACK_REQUEST, "10.9.9", "10.9.9.9");
            Assert.False(rollback.Rollback("HKEY_CURRENT_USER\\Software", "10.9.9.9", ref msg));
            Assert.Equal("Either Invalid source or destination IP in rollback", msg.errorText);

            msg = message(RegEnumMsg.ROLLBACK_REQUEST, localIP, localIP);
            Assert.False(rollback.Rollback("HKEY_CURRENT_USER\\Software", localIP, ref msg));
            Assert.Equal("source or destination IP are same in rollback , what's this", msg.errorText);

            msg = message(RegEnumMsg.ROLLBACK_REQUEST, localIP, "10.9.9.9");
            Assert.True(rollback.Rollback("HKEY_CURRENT_USER\\Software", "10.9.9.9", ref msg));
        }

        [Fact]
        public void SavingALocalRollbackKeepsTheRollbackFilesOfOtherKeys()
        {
            Registry.CurrentUser.CreateSubKey("Software\\P2PRb").Close();
            // The other key's name begins with the same P2PRb as the key being saved, so a removal
            // by prefix would also hit this file; the assertion below requires it to survive.
            string other = Path.Combine("~RBKLOCAL", "10.9.9.9~HKEY_CURRENT_USER=Software=P2PRbOther~10.9.9.9~1.rbk");
            File.WriteAllText(other, "other");
            // The name passed in still has backslashes in the key, unlike the file written above.
            Assert.True(new CRegistryRollback(files).SaveLocalRollbackInfo("10.9.9.9~HKEY_CURRENT_USER\\Software\\P2PRb~10.9.9.9~2.rbk", "HKEY_CURRENT_USER\\Software\\P2PRb"));
            Assert.True(File.Exists(other));
        }

        [Fact]
        public void ARollbackFileThatCannotBeLoadedIsKept()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\P2PRbBad"))
                key.SetValue("V", "x");
            // Files left for this key by earlier runs are removed, so the only rollback file
            // Rollback can find is the unreadable one written next.
            foreach (string old in Directory.GetFiles("~RBK", "*P2PRbBad*"))
                File.Delete(old);
            string file = Path.Combine("~RBK", localIP + "~HKEY_CURRENT_USER=Software=P2PRbBad~10.9.9.9~3.rbk");
            File.WriteAllText(file, "not a saved key");
            // The request comes from another machine to this one, so Rollback acts on the local
            // key; it must fail on loading and leave the file in place.
            RegistryMessage msg = message(RegEnumMsg.ROLLBACK_REQUEST, "10.9.9.9", localIP);
            msg.regkeyObject.keyName = "HKEY_CURRENT_USER\\Software\\P2PRbBad";
            Assert.False(new CRegistryRollback(files).Rollback("HKEY_CURRENT_USER\\Software\\P2PRbBad", localIP, ref msg));
            Assert.Equal("Rollback file in destination machine could not be restored", msg.errorText);
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void AFileIsReadBackWhole()
        {
            // Two lines, so a read that stopped at the first line break would return only "first".
            Assert.True(files.writeEntireFile("first\nsecond", "whole.reg"));
            string content = "";
            Assert.True(files.readEntireFile("whole.reg", ref content));
            Assert.Equal("first\nsecond", content);
        }

        [Fact]
        public void ASingleValueIsRolledBackWithItsType()
        {
            Registry.CurrentUser.CreateSubKey("Software\\P2PEdit").Close();
            RegistryEditing editing = new RegistryEditing(new CRegistryRollback(files), files);
            // After matchR the stored values must be an empty string and the integer 42, so the
            // value's type is kept rather than everything being written as text.
            Assert.True(editing.matchR("HKEY_CURRENT_USER\\Software\\P2PEdit\\Empty", ""));
            Assert.True(editing.matchR("HKEY_CURRENT_USER\\Software\\P2PEdit\\Number", "42"));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\P2PEdit"))
            {
                Assert.Equal("", key.GetValue("Empty"));
                Assert.Equal(42, key.GetValue("Number"));
            }
        }

        [Fact]
        public void AFileMatchWhoseFileNeverArrivedFails()
        {
            Registry.CurrentUser.CreateSubKey("Software\\P2PEdit").Close();
            // files is shared by every test in the class, so this shorter timeout also applies to
            // any later test that uses it.
            files.fileTimeout = 1;
            RegistryMessage msg = message(RegEnumMsg.MATCH_REQUEST, localIP, localIP);
            msg.fileName = "10.9.9.9~HKEY_CURRENT_USER=Software=P2PEdit~" + localIP + "~6.reg";
            // No file of this name is ever written, so matchL has to give up waiting and return
            // false.
            Assert.False(new RegistryEditing(new CRegistryRollback(files), files).matchL("", msg.fileName, ref msg));
        }

        // The next registry report on the peer's queue that tells how a match went.
        static string matchReport()
        {
            // Only reports from the registry sender whose text is the match error or starts with
            // COPY pass the filter, so other reports on the queue are not mistaken for the match
            // result.
            return Parts.report(msg => msg.getMsgFrom() == (int)UISENDERS.Registry && (msg.getMsg() == "MATCH ERROR!" || msg.getMsg().StartsWith("COPY")));
        }

        [Fact]
        public void LocalMatchesThatFailAreReportedAsErrors()
        {
            // This machine's own address and port 7070, so the match runs on the local peer.
            string here = localIP + ":7070";
            RepRegKeyObject rep = new RepRegKeyObject();
            // Software\P2PNone is never created, so both the value match and the whole-key match
            // must fail, and each must post one match error.
            Assert.False(Parts.registry.match("HKEY_CURRENT_USER\\Software\\P2PNone\\V", "x", here, ref rep));
            Assert.Equal("MATCH ERROR!", matchReport());
            RegKeyObject key = new RegKeyObject();
            key.keyName = "HKEY_CURRENT_USER\\Software\\P2PNone";
            Assert.False(Parts.registry.match(key, here, ref rep));
            Assert.Equal("MATCH ERROR!", matchReport());
        }

        [Fact]
        public void TheStandInSavesAndRestoresAKeyWithItsSubkeys()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\P2PStub\\Child"))
                key.SetValue("Deep", "kept");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\P2PStub"))
                key.SetValue("Top", 3);
            // A unique name in the temp folder keeps repeated runs from reading each other's saved
            // files.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".reg");
            hive saved = new hive();
            Assert.True(saved.writeHiveToFile(file, "HKEY_CURRENT_USER\\Software\\P2PStub"));

            // After the save, this block changes a value's type, adds a value and deletes the
            // subkey; loading must undo all three.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\P2PStub", true))
            {
                key.SetValue("Top", "changed");
                key.SetValue("Added", "x");
                key.DeleteSubKeyTree("Child");
            }
            Assert.True(saved.loadHiveFromFile(file, "HKEY_CURRENT_USER\\Software\\P2PStub"));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\P2PStub"))
            {
                // Only Top is left, so loading replaces the key's values instead of merging them
                // with the current ones.
                Assert.Equal(new[] { "Top" }, key.GetValueNames());
                Assert.Equal(3, key.GetValue("Top"));
                using (RegistryKey child = key.OpenSubKey("Child"))
                    Assert.Equal("kept", child.GetValue("Deep"));
            }
            // Saving a key that does not exist fails.
            Assert.False(saved.writeHiveToFile(file, "HKEY_CURRENT_USER\\Software\\P2PMissing"));
        }
    }
}
