using System;
using System.IO;
using System.Net;
using Microsoft.Win32;
using RegistryInterface;
using Xunit;

namespace P2PCS.Tests
{
    [Collection("parts")]
    public class RegistryRuleTests
    {
        static readonly string localIP = Dns.GetHostByName(Dns.GetHostName()).AddressList[0].ToString();
        readonly CRegistryFileHandler files = new CRegistryFileHandler(null, null);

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
            RegistryMessage msg = message(RegEnumMsg.MATCH_REQUEST, localIP, "10.9.9.9");
            Assert.False(backup.Backup("HKEY_CURRENT_USER\\Software", "10.9.9.9", ref msg));
            Assert.Equal("CheckMessageValidity returns false in backup/restore", msg.errorText);

            msg = message(RegEnumMsg.BACKUP_REPLY, "10.9.9.9", localIP);
            msg.fileName = "10.9.9.9~HKEY_CURRENT_USER=Software~" + localIP + "~5.reg";
            Assert.False(backup.Backup("HKEY_CURRENT_USER\\Software", localIP, ref msg));
            Assert.Equal(RegEnumErr.BACKUP_REPLY_ERROR, msg.errorMsgType);

            msg = message(RegEnumMsg.BACKUP_REQUEST, localIP, localIP);
            Assert.False(backup.Backup("HKEY_CURRENT_USER\\Software", localIP, ref msg));
            Assert.Equal("source or destination IP are same in backup/restore , what's this", msg.errorText);

            msg = message(RegEnumMsg.BACKUP_REQUEST, localIP, "10.9.9.9");
            Assert.True(backup.Backup("HKEY_CURRENT_USER\\Software", "10.9.9.9", ref msg));
        }

        [Fact]
        public void RollbackRefusesWrongKindsUnknownOperationsAndOneMachineAtBothEnds()
        {
            CRegistryRollback rollback = new CRegistryRollback(files);
            RegistryMessage msg = message(RegEnumMsg.BACKUP_REQUEST, localIP, "10.9.9.9");
            Assert.False(rollback.Rollback("HKEY_CURRENT_USER\\Software", "10.9.9.9", ref msg));
            Assert.Equal("CheckMessageValidity returns false in rollback", msg.errorText);

            msg = message(RegEnumMsg.ROLLBACK_REPLY, "10.9.9.9", localIP);
            Assert.False(rollback.Rollback("HKEY_CURRENT_USER\\Software", localIP, ref msg));
            Assert.Equal(RegEnumErr.ROLLBACK_REPLY_ERROR, msg.errorMsgType);

            msg = message(RegEnumMsg.ROLLBACK_REQUEST, localIP, localIP);
            Assert.False(rollback.Rollback("HKEY_CURRENT_USER\\Software", localIP, ref msg));
            Assert.Equal("source or destination IP are same in rollback , what's this", msg.errorText);

            msg = message(RegEnumMsg.ROLLBACK_REQUEST, localIP, "10.9.9.9");
            Assert.True(rollback.Rollback("HKEY_CURRENT_USER\\Software", "10.9.9.9", ref msg));
        }

        [Fact]
        public void TheStandInSavesAndRestoresAKeyWithItsSubkeys()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\P2PStub\\Child"))
                key.SetValue("Deep", "kept");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\P2PStub"))
                key.SetValue("Top", 3);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".reg");
            hive saved = new hive();
            Assert.True(saved.writeHiveToFile(file, "HKEY_CURRENT_USER\\Software\\P2PStub"));

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\P2PStub", true))
            {
                key.SetValue("Top", "changed");
                key.SetValue("Added", "x");
                key.DeleteSubKeyTree("Child");
            }
            Assert.True(saved.loadHiveFromFile(file, "HKEY_CURRENT_USER\\Software\\P2PStub"));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\P2PStub"))
            {
                Assert.Equal(new[] { "Top" }, key.GetValueNames());
                Assert.Equal(3, key.GetValue("Top"));
                using (RegistryKey child = key.OpenSubKey("Child"))
                    Assert.Equal("kept", child.GetValue("Deep"));
            }
            Assert.False(saved.writeHiveToFile(file, "HKEY_CURRENT_USER\\Software\\P2PMissing"));
        }
    }
}
