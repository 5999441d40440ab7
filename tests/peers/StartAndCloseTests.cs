/*
 * Starts a third peer as a separate mono process with its own port and working directory, sends it
 * a file from peer A, then closes its window as a window manager would. The test then checks that
 * the process exits, stops listening, logged the received file and left nothing in its incoming or
 * ~RBK folders. Closing goes through libX11 by P/Invoke: top-level windows under the default root
 * are matched by title, and each match is sent a WM_PROTOCOLS client message carrying
 * WM_DELETE_WINDOW.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Xunit;

namespace P2PCS.Tests
{
    [Collection("peers")]
    public class StartAndCloseTests
    {
        /// <summary>
        /// Port for the third peer, set apart from the fixture's two peers.
        /// </summary>
        const int PortC = 7072;
        readonly Peers peers;

        public StartAndCloseTests(Peers peers)
        {
            this.peers = peers;
        }

        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out uint count);
        [DllImport("libX11.so.6")] static extern int XFetchName(IntPtr display, IntPtr window, out string name);
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent e);
        [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);

        /// <summary>
        /// Sequential layout mirrors Xlib's client message event field by field; the five IntPtr
        /// slots stand in for its long data array, so they match the size of a C long on 64-bit
        /// Linux.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct XClientMessageEvent
        {
            public int type; public IntPtr serial; public int sendEvent; public IntPtr display; public IntPtr window;
            public IntPtr messageType; public int format; public IntPtr l0, l1, l2, l3, l4;
        }

        // What a window manager sends when the user closes a window.
        static void closeWindow(string title)
        {
            IntPtr display = XOpenDisplay(null), root, parent, children;
            uint count;
            // Only direct children of the root window are examined.
            XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count);
            for (int i = 0; i < count; i++)
            {
                // The children array holds window ids, read one pointer width at a time.
                IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                string name;
                // A zero return means the window has no name, so it is skipped.
                if (XFetchName(display, window, out name) == 0 || name != title)
                    continue;
                XClientMessageEvent e = new XClientMessageEvent();
                e.type = 33;
                e.window = window;
                e.messageType = XInternAtom(display, "WM_PROTOCOLS", false);
                // Format 32 tells the server the data is in 32-bit units, so l0 carries the
                // WM_DELETE_WINDOW atom.
                e.format = 32;
                e.l0 = XInternAtom(display, "WM_DELETE_WINDOW", false);
                // With an empty event mask the event goes to the client that created the window,
                // which is the peer being closed.
                XSendEvent(display, window, false, IntPtr.Zero, ref e);
            }
            // Xlib buffers requests, so without XFlush the event might never reach the server.
            XFlush(display);
        }

        static bool listening(string ip, int port)
        {
            // A successful connect means something is accepting connections on the port.
            try { new TcpClient(ip, port).Close(); return true; } catch { return false; }
        }

        [Fact]
        public void APeerStartsListensAndShutsDownWhenItsWindowCloses()
        {
            string dirC = Path.Combine(peers.DirA, "peerC"), local = Path.Combine(peers.DirA, "toC"), remote = Path.Combine(dirC, "in");
            Directory.CreateDirectory(local);
            Directory.CreateDirectory(remote);
            File.WriteAllText(Path.Combine(local, "c.txt"), "c");
            // Runs the assembly that contains Form1 with the port as its argument; the working
            // directory puts peer C's log and work folders under dirC.
            ProcessStartInfo start = new ProcessStartInfo("mono", typeof(Form1).Assembly.Location + " " + PortC);
            start.WorkingDirectory = dirC;
            start.UseShellExecute = false;
            Process peerC = Process.Start(start);
            // Probing the port only after startup avoids a false "not listening".
            Peers.WaitForStart(dirC);
            Assert.True(listening(peers.LocalIP, PortC));

            peers.Set("Remote peer (ip:port)", peers.LocalIP + ":" + PortC);
            peers.Set("Local folder", local);
            peers.Set("Remote folder", remote);
            peers.Set("File names", "c.txt");
            peers.Click("Copy files L->R");
            peers.Answer("COPY L->R", true);
            // The expected text has two spaces after the folder path, as in the log line.
            Peers.WaitFor(() => peers.Text("File transfer log").Contains("copy operation on " + remote + "  is Successful"), 60);

            closeWindow("P2PCS - port " + PortC);
            // Waits up to 30 seconds for the process to exit after the close request.
            Assert.True(peerC.WaitForExit(30000));
            Assert.False(listening(peers.LocalIP, PortC));
            Assert.Contains("File Recieved:c.txt", File.ReadAllText(Path.Combine(dirC, "log", "FT.log")));
            // No folders may be left in the incoming folder, and ~RBK must be empty after
            // shutdown.
            Assert.Empty(Directory.GetDirectories(remote));
            Assert.Empty(Directory.GetFiles(Path.Combine(dirC, "~RBK")));
        }
    }
}
