/*
 * Drives two running peers through the shared Peers fixture to test scripts end to end: recording
 * confirmed copy tasks, then saving, listing, loading and running a script; running hand-written
 * registry-file scripts in both directions; and rejecting malformed script files. The constructor
 * points peer A at peer B, at the test registry key and at the Scripts folder before every test.
 * Local registry values go through the Win32 registry API. Peer B's value is read and written as
 * the XML file that Mono keeps for that key under peer B's directory. Each test deletes the script
 * files it creates.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace P2PCS.Tests
{
    [Collection("peers")]
    public class ScriptJobTests
    {
        /// <summary>
        /// The key typed into the form; setLocal and local use the same subkey under
        /// HKEY_CURRENT_USER.
        /// </summary>
        const string Key = "HKEY_CURRENT_USER\\Software\\P2PScript";
        readonly Peers peers;
        /// <summary>
        /// Script files are written straight into this folder so that the peer's listing finds
        /// them.
        /// </summary>
        readonly string scripts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts");

        public ScriptJobTests(Peers peers)
        {
            this.peers = peers;
            // xUnit builds a new instance per test, so these fields are set again before every
            // test.
            peers.Set("Remote peer (ip:port)", peers.PeerB);
            peers.Set("Registry key", Key);
            peers.Set("Scripts folder", scripts);
        }

        static void setLocal(string value)
        {
            // CreateSubKey opens or creates the key, so this works even when the key does not
            // exist yet.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\P2PScript"))
                key.SetValue("S1", value);
        }

        static string local()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\P2PScript"))
                return (string)key.GetValue("S1");
        }

        string remoteFile()
        {
            // The lower-case path under peer B's home directory is where peer B's registry values
            // for the key end up as XML.
            return Path.Combine(peers.DirB, "home/.mono/registry/CurrentUser/software/p2pscript/values.xml");
        }

        void setRemote(string value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(remoteFile()));
            // The value goes into the XML unescaped, so callers pass plain words with no markup.
            File.WriteAllText(remoteFile(), "<values><value name=\"S1\" type=\"string\">" + value + "</value></values>");
        }

        string remote()
        {
            // A missing file reads as empty, so WaitFor polling keeps retrying instead of
            // throwing.
            if (!File.Exists(remoteFile()))
                return "";
            try
            {
                // Reads only the first value element, which is S1 in the layout setRemote writes;
                // a file caught half-written raises XmlException and also reads as empty.
                return System.Xml.Linq.XElement.Load(remoteFile()).Element("value").Value;
            }
            catch (System.Xml.XmlException)
            {
                return "";
            }
        }

        void waitForLog(string box, string text)
        {
            // The third argument hands WaitFor the box's current text, for use when the expected
            // line never appears.
            Peers.WaitFor(() => peers.Text(box).Contains(text), 60, () => peers.Text(box));
        }

        void loadAndRun(string name)
        {
            // Listing comes first because SelectScript can only pick names the list shows; the
            // assert stops the test if the script was not listed.
            peers.Click("List scripts");
            Assert.True(peers.SelectScript(name));
            peers.Click("Load script");
            peers.Click("Run script");
        }

        [Fact]
        public void RecordsSavesListsLoadsAndRunsAScript()
        {
            // The GUID keeps the script name unique across runs.
            string name = "recorded" + Guid.NewGuid().ToString("N") + ".xml";
            string local = Path.Combine(peers.DirA, "scriptL"), remoteDir = Path.Combine(peers.DirB, "scriptR");
            Directory.CreateDirectory(local);
            Directory.CreateDirectory(remoteDir);
            File.WriteAllText(Path.Combine(local, "s.txt"), "scripted");
            setLocal("recorded");
            setRemote("old");
            peers.Set("Local folder", local);
            peers.Set("Remote folder", remoteDir);
            peers.Set("File names", "s.txt");
            peers.Set("Value names", "S1");
            // While Record is checked, a confirmed task is written to the script log as recorded.
            peers.Check("Record", true);
            try
            {
                peers.Click("Copy files L->R");
                peers.Answer("COPY L->R", true);
                peers.Click("Copy values L->R");
                peers.Answer("<COPYVALUES> L->R", true);
                // a confirmed task is recorded once its box has closed
                waitForLog("Script log", "Reg task LCopyR recorded");
                waitForLog("Script log", "File task LCopyR recorded");
            }
            finally
            {
                // Unchecking in finally keeps later tests from recording, even if a wait above
                // fails.
                peers.Check("Record", false);
            }
            // Recording alone copied nothing; the file appears only after the script runs.
            Assert.Empty(Directory.GetFiles(remoteDir));
            peers.Set("Script name", name);
            peers.Click("Save script");
            waitForLog("Script log", "Script Saved:");

            loadAndRun(name);
            Assert.Contains("File LCopyR", peers.Text("Results"));
            Assert.Contains("Reg LCopyR", peers.Text("Results"));
            waitForLog("Script log", "LCopyR Registry Task Successfully Queued");
            Assert.Contains("LCopyR File Task Successfully Queued", peers.Text("Script log"));
            // Both tasks are only queued, so this polls until the file exists and peer B's value
            // matches the local "recorded".
            Peers.WaitFor(() => File.Exists(Path.Combine(remoteDir, "s.txt")) && remote() == "recorded", 60);
            Assert.Equal("scripted", File.ReadAllText(Path.Combine(remoteDir, "s.txt")));
            File.Delete(Path.Combine(scripts, name));
        }

        /// <summary>
        /// Writes a one-task Reg script by hand, from peer A's address to peer B, naming the given
        /// command and .reg file; the file name starts with the command and is returned for
        /// loading.
        /// </summary>
        string regFileScript(string command, string regFile)
        {
            string name = command + Guid.NewGuid().ToString("N") + ".xml";
            File.WriteAllText(Path.Combine(scripts, name),
                "<?xml version='1.0' ?><Script xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"XMLSchema1.xsd\">"
                + "<Task><Type>Reg</Type><Command>" + command + "</Command><LocalIP>" + peers.LocalIP + ":" + Peers.PortA
                + "</LocalIP><RemoteIP>" + peers.PeerB + "</RemoteIP><SKey></SKey><RegFile>" + regFile + "</RegFile><Value /></Task></Script>");
            return name;
        }

        [Fact]
        public void RunsRegFileTasksBothWays()
        {
            setRemote("saved");
            peers.Click("Back up key");
            waitForLog("Registry log", "Backup Operation Succeeded");
            // Single asserts that the backup produced exactly one matching .reg file in peer A's
            // ~REG folder; only its file name goes into the script.
            string regFile = Path.GetFileName(Directory.GetFiles(Path.Combine(peers.DirA, "~REG"), "*P2PScript*.reg").Single());

            // Changing the value after the backup lets the next assert show that the match
            // restored "saved".
            setRemote("changed");
            string name = regFileScript("LMatchR", regFile);
            loadAndRun(name);
            waitForLog("Registry log", "MATCH File Success!");
            Assert.Equal("saved", remote());
            File.Delete(Path.Combine(scripts, name));

            setLocal("mine");
            // The remote-to-local task is given the same file name, so the backup is also copied
            // into peer B's ~REG folder.
            File.Copy(Path.Combine(peers.DirA, "~REG", regFile), Path.Combine(peers.DirB, "~REG", regFile));
            name = regFileScript("RMatchL", regFile);
            loadAndRun(name);
            waitForLog("Registry log", "MATCH FILE REMOTE TO LOCAL SUCCESS");
            // "mine" is overwritten by "saved", the value held in the backup file.
            Assert.Equal("saved", local());
            File.Delete(Path.Combine(scripts, name));
        }

        [Fact]
        public void InvalidScriptsAreNotListed()
        {
            // One file lacks the XML declaration and schema attributes and has an empty Task; the
            // other declares a File task with only a LocalIP.
            string header = Guid.NewGuid().ToString("N") + ".xml", task = Guid.NewGuid().ToString("N") + ".xml";
            File.WriteAllText(Path.Combine(scripts, header), "<Script><Task /></Script>");
            File.WriteAllText(Path.Combine(scripts, task), "<?xml version='1.0' ?><Script xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" "
                + "xsi:noNamespaceSchemaLocation=\"XMLSchema1.xsd\"><Task><Type>File</Type><LocalIP>a</LocalIP></Task></Script>");
            try
            {
                peers.Click("List scripts");
                waitForLog("Script log", task + " File is not a Valid Script File.");
                Assert.Contains(header + " File is not a Valid Script File.", peers.Text("Script log"));
                // Neither rejected file may appear in the list.
                Assert.False(peers.SelectScript(header));
                Assert.False(peers.SelectScript(task));
            }
            finally
            {
                // Deleting in finally keeps later listings from logging these files again.
                File.Delete(Path.Combine(scripts, header));
                File.Delete(Path.Combine(scripts, task));
            }
        }
    }
}
