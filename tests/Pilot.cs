using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace MSFS
{
    /// <summary>
    /// A phone client on 127.0.0.1 against the program's main window, which runs in a folder of its
    /// own with the stand-in's aircraft file and a settings.json with a free custom port. The
    /// window's messages are pumped while the client waits, and the console is kept for the
    /// stand-in's event lines.
    /// </summary>
    class Pilot : IDisposable
    {
        public const string Aircraft = "Title=Airbus A320 Neo\nPLANE LATITUDE=47.45\nPLANE LONGITUDE=-122.31\nPLANE ALTITUDE=430\n"
            + "NUMBER OF ENGINES=2\nBRAKE PARKING POSITION=1\nFLAPS NUM HANDLE POSITIONS=5\nGEAR HANDLE POSITION=1\nAUTOPILOT ALTITUDE LOCK VAR=12000\n";

        public readonly MainForm form;
        public readonly int port;
        readonly UdpClient client = new UdpClient();
        readonly StringWriter console = new StringWriter();
        readonly TextWriter stdout = Console.Out;

        public Pilot(string aircraft = Aircraft)
        {
            Environment.CurrentDirectory = Folder();
            File.WriteAllText("aircraft.txt", aircraft);
            Environment.SetEnvironmentVariable("SIMCONNECT_AIRCRAFT", Path.GetFullPath("aircraft.txt"));
            port = FreePort();
            File.WriteAllText("settings.json", "{\"port\":" + port + ",\"customPort\":true}");
            Console.SetOut(TextWriter.Synchronized(console));

            form = new MainForm();
            form.Show();
            Pump(() => form.Controls[0].Text.Contains("Simulator: connected"), 5000);
        }

        public static string Folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static int FreePort()
        {
            using (var probe = new UdpClient(0))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }

        public string Output => console.ToString();

        public void Send(params byte[] packet)
        {
            client.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        public void Send(byte command, byte[] payload)
        {
            var packet = new byte[1 + payload.Length];
            packet[0] = command;
            payload.CopyTo(packet, 1);
            Send(packet);
        }

        /// <summary>
        /// Polls until a reply satisfies done, for at most 2 s; null when none does.
        /// </summary>
        public byte[] Poll(Func<byte[], bool> done = null)
        {
            DateTime until = DateTime.Now.AddSeconds(2);
            while (DateTime.Now < until)
            {
                Send(0);
                if (Pump(() => client.Available > 0, 200))
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] reply = client.Receive(ref from);
                    if (done == null || done(reply))
                    {
                        return reply;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Pumps the window's messages until the condition holds or the time is up.
        /// </summary>
        public static bool Pump(Func<bool> condition, int milliseconds)
        {
            DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > until)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public void Dispose()
        {
            if (!form.IsDisposed)
            {
                form.Close();
            }
            client.Close();
            Console.SetOut(stdout);
        }
    }
}
