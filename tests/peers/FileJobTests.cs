/*
 * Runs file jobs end to end between peer A, driven through its window, and peer B, a separate
 * process. The jobs are listing a remote folder, copying both ways, matching folders, rolling back
 * either side, and refusing names that do not exist. Each test builds folders under the two peers'
 * work directories, fills A's text boxes, clicks a button, and answers the confirmation box. It
 * then waits for a line in the file transfer log before comparing folder listings. The shared
 * Peers fixture keeps both peers running for every test in the collection.
 */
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

        /// <summary>
        /// Each file's content is its own name plus the root, so same-named files on the two peers
        /// differ in content and length; every file gets the same fixed write time, and a call with
        /// no names just makes an empty folder.
        /// </summary>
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
            // The results also tell whether the remote folder has a rollback, and none has been
            // made here.
            Assert.Contains("Rollback available: no", peers.Text("Results"));
        }
    
        void setUp(string local, string remote, string names)
        {
            peers.Set("Remote peer (ip:port)", peers.PeerB);
            peers.Set("Local folder", local);
            peers.Set("Remote folder", remote);
            // Several file names go in one space-separated string.
            peers.Set("File names", names);
        }

        static string[] listing(string dir)
        {
            // Gives name=length per file, sorted, so two listings are equal when the same names
            // have the same lengths; an edit that keeps a file's length is not seen.
            return Directory.GetFiles(dir).Select(f => Path.GetFileName(f) + "=" + File.ReadAllText(f).Length).OrderBy(n => n).ToArray();
        }

        string waitForLog(string text)
        {
            // Waits up to 60 seconds, and a timeout reports the whole log.
            Peers.WaitFor(() => peers.Text("File transfer log").Contains(text), 60, () => peers.Text("File transfer log"));
            return peers.Text("File transfer log");
        }

        [Fact]
        public void CopiesLocalToRemoteInChunksAndRollsBack()
        {
            string local = folder(peers.DirA, "copyL", "small.txt");
            // Each byte is its index times 7, truncated to a byte, so a lost or misplaced block of
            // the large file changes the compared content.
            File.WriteAllBytes(Path.Combine(local, "big.bin"), Enumerable.Range(0, 2500000).Select(i => (byte)(i * 7)).ToArray());
            File.SetLastWriteTime(Path.Combine(local, "big.bin"), new DateTime(2021, 5, 6, 7, 8, 9));
            // The remote already has a small.txt with different content and an other.txt that the
            // copy must leave alone.
            string remote = folder(peers.DirB, "copyR", "small.txt", "other.txt");
            string[] before = listing(remote);
            setUp(local, remote, "small.txt big.bin");
            peers.Click("Copy files L->R");
            string report = peers.Answer("COPY L->R", true);
            // Only big.bin is announced as new, because small.txt already exists remotely and is
            // overwritten.
            Assert.EndsWith("Following New files will be created \r\nbig.bin", report);
            waitForLog("copy operation on " + remote + "  is Successful");
            foreach (string name in new[] { "small.txt", "big.bin" })
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(local, name)), File.ReadAllBytes(Path.Combine(remote, name)));
                // Write times must be carried over as well as content.
                Assert.Equal(File.GetLastWriteTime(Path.Combine(local, name)), File.GetLastWriteTime(Path.Combine(remote, name)));
            }
            // Exactly one rollback folder named after this machine's address is left in the remote
            // folder.
            Assert.Single(Directory.GetDirectories(remote, "RollBack_" + peers.LocalIP + "_*"));

            peers.Click("Roll back remote folder");
            waitForLog("RollBack operation on  " + remote + "  is Successful");
            // The rollback must bring back the listing taken before the copy, removing big.bin and
            // the local small.txt.
            Assert.Equal(before, listing(remote));
        }
    
        [Fact]
        public void CopiesRemoteToLocalAndRollsBackLocally()
        {
            string local = folder(peers.DirA, "pullL", "keep.txt", "a.txt");
            string[] before = listing(local);
            string remote = folder(peers.DirB, "pullR", "a.txt", "b.txt", "c.txt");
            // The appended text gives remote a.txt a different length from local a.txt, so a
            // missing restore would show in the listing check after rollback.
            File.AppendAllText(Path.Combine(remote, "a.txt"), " changed");
            setUp(local, remote, "a.txt b.txt");
            peers.Click("Copy files R->L");
            peers.Answer("COPY R->L", true);
            waitForLog("Remote to local copy operation completed");
            Assert.Equal(File.ReadAllText(Path.Combine(remote, "a.txt")), File.ReadAllText(Path.Combine(local, "a.txt")));
            Assert.Equal(File.ReadAllText(Path.Combine(remote, "b.txt")), File.ReadAllText(Path.Combine(local, "b.txt")));
            // The local folder ends up with keep.txt, a.txt and b.txt; c.txt was not named, so it
            // is not copied.
            Assert.Equal(3, listing(local).Length);

            peers.Click("Roll back local folder");
            waitForLog("RollBack Completed on " + local);
            Assert.Equal(before, listing(local));
        }

        [Fact]
        public void MatchesBothWays()
        {
            string local = folder(peers.DirA, "matchL", "x.txt", "y.txt", "z.txt");
            string remote = folder(peers.DirB, "matchR", "old.txt", "x.txt");
            setUp(local, remote, "x.txt y.txt");
            peers.Click("Match folder L->R");
            // old.txt exists remotely but is not among the named files, so the L->R confirmation
            // lists it for deletion.
            Assert.Contains("deleted\r\n\r\nold.txt", peers.Answer("MATCH L->R", true));
            waitForLog("match operation on " + remote + "  is Successful");
            // After matching, the remote folder holds exactly the named files.
            Assert.Equal(new[] { "x.txt", "y.txt" }, Directory.GetFiles(remote).Select(Path.GetFileName).OrderBy(n => n).ToArray());
            Assert.Equal(File.ReadAllText(Path.Combine(local, "y.txt")), File.ReadAllText(Path.Combine(remote, "y.txt")));

            File.WriteAllText(Path.Combine(remote, "w.txt"), "w");
            // w.txt now exists only remotely; matching R->L by that name must leave the local
            // folder with only w.txt, one character long, removing x, y and z.
            setUp(local, remote, "w.txt");
            peers.Click("Match folder R->L");
            peers.Answer("MATCH R->L", true);
            waitForLog("Remote to local match operation completed");
            Assert.Equal(new[] { "w.txt=1" }, listing(local));
        }

        [Fact]
        public void CopyOfAMissingNameFailsAndChangesNothing()
        {
            string local = folder(peers.DirA, "missL", "here.txt");
            string remote = folder(peers.DirB, "missR", "there.txt");
            string[] remoteBefore = listing(remote), localBefore = listing(local);
            setUp(local, remote, "here.txt gone.txt");
            peers.Click("Copy files L->R");
            peers.Answer("COPY L->R", true);
            // A single missing name fails the whole L->R copy, and here.txt is not sent either, as
            // the listing check at the end shows.
            waitForLog("File Copy Operation Failed..One or more files could not be found on source machine.");

            setUp(local, remote, "gone.txt");
            peers.Click("Copy files R->L");
            peers.Answer("COPY R->L", true);
            waitForLog("Error: Could not read gone.txt");
            Assert.Equal(remoteBefore, listing(remote));
            // Neither folder may have changed after both failed copies.
            Assert.Equal(localBefore, listing(local));
        }
    }
}
