/*
 * Sets up the two peers that the peer tests share. Peer B runs as a separate mono process inside a
 * network namespace, with its home and registry folders under DirB. Peer A's Form1 runs on an STA
 * thread of this process, with DirA as the working directory. Tests reach A's controls only by
 * label or button text, and every access goes through Window.Invoke on the UI thread. xunit makes
 * one instance for the "peers" collection and disposes it afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace P2PCS.Tests
{
    /// <summary>
    /// Peer A is a P2PCS window in this process, driven through its controls as a user would;
    /// peer B is a P2PCS process on its own address (tests/run makes the two hosts).
    /// </summary>
    public class Peers : IDisposable
    {
        public const int PortA = 7070, PortB = 7071;
        public readonly string DirA, DirB, PeerB, LocalIP;
        public Form1 Window;
        Process peerB;

        public Peers()
        {
            // P2PCS_WORK must be set, because Path.Combine throws on a null path.
            string work = Environment.GetEnvironmentVariable("P2PCS_WORK");
            DirA = Path.Combine(work, "a");
            DirB = Path.Combine(work, "b");
            LocalIP = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName()).AddressList[0].ToString();
            PeerB = Environment.GetEnvironmentVariable("P2PCS_PEER_B_IP") + ":" + PortB;

            // ip netns exec puts B in the namespace named by the variable; HOME and
            // MONO_REGISTRY_PATH send B's registry into DirB, which is how the registry tests read
            // B's keys straight from files, and B gets its port as an argument.
            ProcessStartInfo start = new ProcessStartInfo("ip", "netns exec " + Environment.GetEnvironmentVariable("P2PCS_PEER_B_NETNS")
                + " env HOME=" + DirB + "/home MONO_REGISTRY_PATH=" + DirB + "/machine mono "
                + typeof(Form1).Assembly.Location + " " + PortB);
            start.WorkingDirectory = DirB;
            start.UseShellExecute = false;
            peerB = Process.Start(start);
            // A is started only after B has written its log.
            WaitForStart(DirB);

            // A's relative folders, such as ~REG and log, are created under DirA.
            Directory.SetCurrentDirectory(DirA);
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                Window = new Form1(PortA);
                Window.Shown += delegate { shown.Set(); };
                Application.Run(Window);
            });
            // The Windows Forms UI thread must be single-threaded apartment, and as a background
            // thread it does not keep the test process alive.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // The constructor returns only after the window is shown, so Window is set and Invoke
            // can reach it.
            shown.WaitOne();
        }

        public void Dispose()
        {
            // Only B is killed; A's UI thread is a background thread.
            peerB.Kill();
        }

        /// <summary>A peer has started once its window has opened its logs, after its server is up.</summary>
        public static void WaitForStart(string peerDir)
        {
            WaitFor(() => File.Exists(Path.Combine(peerDir, "log", "FT.log")), 60);
        }

        public static void WaitFor(Func<bool> condition, int seconds = 30, Func<string> seen = null)
        {
            // Polls every 200 ms; on timeout the Assert fails the test, adding seen()'s text when
            // one is given.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out" + (seen == null ? "" : ", seeing: " + seen()));
                Thread.Sleep(200);
            }
        }

        T onWindow<T>(Func<T> work)
        {
            // Invoke runs the delegate on the window's thread and waits for its result, since
            // controls may only be touched from the thread that created them.
            return (T)Window.Invoke(work);
        }

        static Control find(Control parent, Func<Control, bool> match)
        {
            // Depth-first through child controls; returns the first match in control order, or
            // null when none matches.
            foreach (Control c in parent.Controls)
            {
                if (match(c))
                    return c;
                Control inner = find(c, match);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        /// <summary>The text box that follows the label.</summary>
        TextBox box(string label)
        {
            Control labelled = find(Window, c => c is Label && c.Text == label);
            Control.ControlCollection siblings = labelled.Parent.Controls;
            // Depends on each text box coming right after its label in the parent's control
            // collection.
            return (TextBox)siblings[siblings.IndexOf(labelled) + 1];
        }

        public void Set(string label, string text)
        {
            onWindow(() => box(label).Text = text);
        }

        public string Text(string label)
        {
            return onWindow(() => box(label).Text);
        }

        public void Click(string button)
        {
            // The 0 is returned only because onWindow needs a value.
            onWindow(() => { ((Button)find(Window, c => c is Button && c.Text == button)).PerformClick(); return 0; });
        }

        public void Check(string checkBox, bool on)
        {
            onWindow(() => ((CheckBox)find(Window, c => c is CheckBox && c.Text == checkBox)).Checked = on);
        }

        /// <summary>Selects the item of the scripts list that ends with the name; false when none does.</summary>
        public bool SelectScript(string name)
        {
            return onWindow(() =>
            {
                ListBox list = (ListBox)find(Window, c => c is ListBox);
                // When no item ends with the name, FirstOrDefault yields null, which clears the
                // selection.
                list.SelectedItem = list.Items.Cast<string>().FirstOrDefault(i => i.EndsWith(name));
                return list.SelectedItem != null;
            });
        }

        /// <summary>Waits for the confirmation box with this title, returns its text and answers it.</summary>
        public string Answer(string title, bool yes)
        {
            Form box = null;
            // Polls the open forms for the title; on timeout the message lists every open form's
            // title and A's three logs.
            WaitFor(() => (box = onWindow(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title))) != null, 30,
                () => string.Join(", ", onWindow(() => Application.OpenForms.Cast<Form>().Select(f => f.Text).ToArray()))
                    + " | " + Text("File transfer log") + " | " + Text("Registry log") + " | " + Text("Script log"));
            // The box's message is read by reflection from its private msgbox_text field.
            string text = onWindow(() => (string)box.GetType().GetField("msgbox_text",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box));
            onWindow(() => { ((Button)find(box, c => c is Button && c.Text == (yes ? "Yes" : "No"))).PerformClick(); return 0; });
            return text;
        }
    }

    /// <summary>
    /// One Peers instance serves every class marked with the "peers" collection, and those classes
    /// run one after another.
    /// </summary>
    [CollectionDefinition("peers")]
    public class PeersCollection : ICollectionFixture<Peers> { }
}
