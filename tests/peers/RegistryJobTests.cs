/*
 * Runs registry jobs end to end between peer A and peer B on the current-user key
 * Software\P2PTest. The jobs are listing subkeys and values, copying chosen values, matching the
 * whole key, backup, restore and rollback, rolling back to startup, and refused backups. A's key
 * lives in this process's registry and is read with Microsoft.Win32. B's key is reached through
 * the values.xml file in B's registry folder, which tests write directly and then poll until B's
 * changes show. Setting the remote peer to A's own address makes a job act on A.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace P2PCS.Tests
{
    [Collection("peers")]
    public class RegistryJobTests
    {
        const string Key = "HKEY_CURRENT_USER\\Software\\P2PTest";
        readonly Peers peers;

        /// <summary>
        /// A new instance is made for each test, so the peer and key boxes that tests change are
        /// reset before each one.
        /// </summary>
        public RegistryJobTests(Peers peers)
        {
            this.peers = peers;
            peers.Set("Remote peer (ip:port)", peers.PeerB);
            peers.Set("Registry key", Key);
        }

        // Peer A's key, in this process's registry store.
        static void setLocal(params object[] nameValues)
        {
            // The false argument skips the exception when the key is missing; recreating the key
            // leaves only the given values.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\P2PTest", false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\P2PTest"))
                for (int i = 0; i < nameValues.Length; i += 2)
                    key.SetValue((string)nameValues[i], nameValues[i + 1]);
        }

        static string local()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\P2PTest"))
                return string.Join(" ", key.GetValueNames().OrderBy(n => n).Select(n => n + "=" + key.GetValue(n)));
        }

        // Peer B's key, in the folder of B's registry store.
        string remoteFile()
        {
            // The path under B's home, with lower-case key segments, is where B keeps
            // Software\P2PTest.
            return Path.Combine(peers.DirB, "home/.mono/registry/CurrentUser/software/p2ptest/values.xml");
        }

        void setRemote(params object[] nameValues)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(remoteFile()));
            XElement values = new XElement("values");
            // Arguments come in name, value pairs; an int is stored with type int and anything
            // else as string.
            for (int i = 0; i < nameValues.Length; i += 2)
                values.Add(new XElement("value", new XAttribute("name", nameValues[i]),
                    new XAttribute("type", nameValues[i + 1] is int ? "int" : "string"), nameValues[i + 1]));
            // The whole file is replaced, so values not listed disappear from B's key.
            values.Save(remoteFile());
        }

        // While peer B restores or writes the key its file is rewritten, and a read then finds no values.
        string remote()
        {
            // A missing file counts as a key with no values.
            if (!File.Exists(remoteFile()))
                return "";
            try
            {
                return string.Join(" ", XElement.Load(remoteFile()).Elements("value").Select(v => (string)v.Attribute("name") + "=" + v.Value).OrderBy(n => n));
            }
            catch (System.Xml.XmlException)
            {
                return "";
            }
        }

        void waitForLog(string text)
        {
            Peers.WaitFor(() => peers.Text("Registry log").Contains(text), 60, () => peers.Text("Registry log"));
            // Clearing the log after a match keeps the next wait from finding an older line.
            peers.Set("Registry log", "");
        }

        [Fact]
        public void ShowsSubkeysAndValuesOfBothPeers()
        {
            setRemote("R1", "r");
            // A folder beside values.xml shows up in B's key as the subkey child.
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(remoteFile()), "child"));
            peers.Click("Subkeys");
            Peers.WaitFor(() => peers.Text("Results").Contains("child"));
            peers.Click("Values");
            Peers.WaitFor(() => peers.Text("Results").Contains("R1 = System.String:r"));

            setLocal("L1", 7);
            // With the remote set to A's own address, Values lists A's key.
            peers.Set("Remote peer (ip:port)", peers.LocalIP + ":" + Peers.PortA);
            peers.Click("Values");
            Assert.Contains("L1 = System.Int32:7", peers.Text("Results"));

            peers.Set("Remote peer (ip:port)", peers.PeerB);
            // A subkey that does not exist on B makes the retrieval fail with the reply error.
            peers.Set("Registry key", Key + "\\Missing");
            peers.Click("Values");
            waitForLog("RETRIEVE REPLY ERROR");
        }

        [Fact]
        public void CopiesChosenValuesBothWays()
        {
            setLocal("S1", "local", "N1", 11, "Keep", "a");
            setRemote("S1", "remote", "N1", 22, "Other", "b");
            peers.Set("Value names", "S1 N1");
            peers.Click("Copy values L->R");
            // The confirmation shows S1's old remote value and the new local one.
            Assert.Contains("Old Value = remote\r\nNew Value = local", peers.Answer("<COPYVALUES> L->R", true));
            // Only the named S1 and N1 change on B; Other keeps its value.
            Peers.WaitFor(() => remote() == "N1=11 Other=b S1=local", 60, remote);

            setRemote("S1", "remote", "N1", 22, "Other", "b");
            peers.Click("Copy values R->L");
            peers.Answer("<COPYVALUES> R->L", true);
            // Copied back from B, S1 and N1 take B's values while the local-only Keep stays.
            Peers.WaitFor(() => local() == "Keep=a N1=22 S1=remote", 60, local);

            // a local change of one value, rolled back
            setLocal("S1", "local", "Keep", "a");
            peers.Set("Value names", "S1");
            peers.Click("Copy values R->L");
            peers.Answer("<COPYVALUES> R->L", true);
            Peers.WaitFor(() => local() == "Keep=a S1=remote", 60, local);
            // Rollback is aimed at A's own address, so it undoes the change on A and returns S1 to
            // its local value.
            peers.Set("Remote peer (ip:port)", peers.LocalIP + ":" + Peers.PortA);
            peers.Click("Roll back key");
            Peers.WaitFor(() => local() == "Keep=a S1=local", 60, local);
        }

        [Fact]
        public void MatchesTheWholeKeyBothWays()
        {
            setLocal("S1", "local", "N1", 11);
            setRemote("S1", "remote", "Gone", "x");
            peers.Set("Value names", "S1 N1");
            peers.Click("Match key L->R");
            // Gone is not in the local key, so the L->R match confirmation lists it for deletion,
            // and B ends with exactly A's values.
            Assert.Contains("deleted\r\n\r\nName = Gone", peers.Answer("<MATCHKEY> L->R", true));
            Peers.WaitFor(() => remote() == "N1=11 S1=local", 60, remote);

            setRemote("S1", "remote", "New", "n");
            peers.Set("Value names", "S1 New");
            peers.Click("Match key R->L");
            peers.Answer("<MATCHKEY> R->L", true);
            // Matching from B removes the local N1, which B does not have.
            Peers.WaitFor(() => local() == "New=n S1=remote", 60, local);
        }

        [Fact]
        public void BacksUpRestoresAndRollsBackARemoteKey()
        {
            setRemote("S1", "saved", "N1", 1);
            peers.Click("Back up key");
            waitForLog("Backup Operation Succeeded");
            // The backup file lands in A's ~REG folder; Single fails if earlier runs left more
            // than one matching file.
            string backup = Path.GetFileName(Directory.GetFiles(Path.Combine(peers.DirA, "~REG"), "*P2PTest*.reg").Single());

            setRemote("S1", "changed");
            // Restore takes the backup's file name from this box.
            peers.Set(".reg file (~REG)", backup);
            peers.Click("Restore key");
            waitForLog("Restore Operation Succeeded");
            Assert.Equal("N1=1 S1=saved", remote());

            peers.Click("Roll back key");
            waitForLog("Rollback Operation Succeeded");
            // Rollback undoes the restore, bringing back the changed state.
            Peers.WaitFor(() => remote() == "S1=changed", 60, remote);
        }

        [Fact]
        public void RollsBackToTheStartupState()
        {
            // The key is made only now, after peer A started, so returning to the startup state
            // must delete it.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\P2PStartup", false);
            Registry.CurrentUser.CreateSubKey("Software\\P2PStartup").Close();
            peers.Click("Roll back to startup");
            waitForLog("Rollback to Startup State Succeeded");
            Assert.Null(Registry.CurrentUser.OpenSubKey("Software\\P2PStartup"));
        }

        [Fact]
        public void BackupOfAMissingKeyOrToThisPeerFails()
        {
            // A key that does not exist on B makes the backup fail.
            peers.Set("Registry key", Key + "\\Missing");
            peers.Click("Back up key");
            waitForLog("Backup Operation Failed");
            // With both ends at A's own address, the backup is refused as having the same source
            // and destination.
            peers.Set("Remote peer (ip:port)", peers.LocalIP + ":" + Peers.PortA);
            peers.Click("Back up key");
            waitForLog("Backup Operation Failed: due to src ip and dest ip are same");
        }
    }
}
