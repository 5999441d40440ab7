using System;
using System.IO;
using System.Linq;
using Xunit;

namespace P2PCS.Tests
{
    [Collection("peers")]
    public class FileJobTests
    {
        readonly Peers peers;

        public FileJobTests(Peers peers)
        {
            this.peers = peers;
        }

        string folder(string root, string name, params string[] files)
        {
            string dir = Path.Combine(root, name);
            Directory.CreateDirectory(dir);
            foreach (string file in files)
            {
                File.WriteAllText(Path.Combine(dir, file), file + " of " + root);
                File.SetLastWriteTime(Path.Combine(dir, file), new DateTime(2020, 1, 2, 3, 4, 5));
            }
            return dir;
        }

        [Fact]
        public void ListsRemoteSubfoldersAndFiles()
        {
            string remote = folder(peers.DirB, "browse", "one.txt");
            folder(remote, "sub1");
            peers.Set("Remote peer (ip:port)", peers.PeerB);
            peers.Set("Remote folder", remote);
            peers.Click("Remote subfolders");
            Peers.WaitFor(() => peers.Text("Results").Contains("sub1"));
            peers.Click("Remote files");
            Peers.WaitFor(() => peers.Text("Results").Contains("one.txt"));
            Assert.Contains("Rollback available: no", peers.Text("Results"));
        }
    
        void setUp(string local, string remote, string names)
        {
            peers.Set("Remote peer (ip:port)", peers.PeerB);
            peers.Set("Local folder", local);
            peers.Set("Remote folder", remote);
            peers.Set("File names", names);
        }

        static string[] listing(string dir)
        {
            return Directory.GetFiles(dir).Select(f => Path.GetFileName(f) + "=" + File.ReadAllText(f).Length).OrderBy(n => n).ToArray();
        }

        string waitForLog(string text)
        {
            Peers.WaitFor(() => peers.Text("File transfer log").Contains(text), 60, () => peers.Text("File transfer log"));
            return peers.Text("File transfer log");
        }

        [Fact]
        public void CopiesLocalToRemoteInChunksAndRollsBack()
        {
            string local = folder(peers.DirA, "copyL", "small.txt");
            File.WriteAllBytes(Path.Combine(local, "big.bin"), Enumerable.Range(0, 2500000).Select(i => (byte)(i * 7)).ToArray());
            File.SetLastWriteTime(Path.Combine(local, "big.bin"), new DateTime(2021, 5, 6, 7, 8, 9));
            string remote = folder(peers.DirB, "copyR", "small.txt", "other.txt");
            string[] before = listing(remote);
            setUp(local, remote, "small.txt big.bin");
            peers.Click("Copy files L->R");
            string report = peers.Answer("COPY L->R", true);
            Assert.EndsWith("Following New files will be created \r\nbig.bin", report);
            waitForLog("copy operation on " + remote + "  is Successful");
            foreach (string name in new[] { "small.txt", "big.bin" })
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(local, name)), File.ReadAllBytes(Path.Combine(remote, name)));
                Assert.Equal(File.GetLastWriteTime(Path.Combine(local, name)), File.GetLastWriteTime(Path.Combine(remote, name)));
            }
            Assert.Single(Directory.GetDirectories(remote, "RollBack_" + peers.LocalIP + "_*"));

            peers.Click("Roll back remote folder");
            waitForLog("RollBack operation on  " + remote + "  is Successful");
            Assert.Equal(before, listing(remote));
        }
    }
}
