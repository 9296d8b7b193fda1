// Stand-in for the Bluetooth modules and programming boards, which are devices this machine
// lacks: serves N simulated modules (SimulatedModule) and one multiplexing programming board on
// pseudo-terminals, so the program under test can open them as serial ports (under Mono with
// LD_PRELOAD=stubs/ptyserial/libptyserial.so).
//
// For each port a socat process joins two ptys: DIR/dutI (for the client) and DIR/dutI.dev
// (opened here). DIR/board is the board of the "one helper port for all DUTs" kind: every byte
// written to it is a pin command 0PPPPPPS (S = level, bit 7 = tri-state) that it echoes back;
// pin 2n is XRES of DUT n and pin 2n-1 its mode strap (CTS and UART_RX, which change nothing
// here); a DUT number beyond the modules present means all of them. Boards that share the DUT's
// own port are modelled in SimulatedModule (any byte that does not start an HCI command is echoed
// as a pin command).
//
// Usage: DeviceStandIn.exe DIR N [-v]
//   prints the port paths, then serves until killed. -v logs every command to stderr. The socats
//   exit by themselves within a second of this process dying.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace BravoNix.Stubs
{
    public class DeviceStandIn : IDisposable
    {
        public readonly string Dir;
        public readonly List<SimulatedModule> Modules = new List<SimulatedModule>();
        /// <summary>Path of the programming board's port (pin commands for all modules).</summary>
        public string BoardPath { get { return Path.Combine(Dir, "board"); } }
        public Action<string> Log = delegate { };
        readonly List<PtyLink> links = new List<PtyLink>();

        public DeviceStandIn(string dir, int moduleCount)
        {
            Dir = Path.GetFullPath(dir);
            for (int i = 0; i < moduleCount; i++)
            {
                SimulatedModule m = new SimulatedModule(i, Modules);
                m.PortPath = Path.Combine(Dir, "dut" + (i + 1));
                Modules.Add(m);
            }
        }

        /// <summary>Client-side path of module i (zero-based): DIR/dut(i+1).</summary>
        public string PortPath(int i) { return Modules[i].PortPath; }

        /// <summary>Creates the ptys and starts answering. Throws if socat does not come up.</summary>
        public void Start()
        {
            Directory.CreateDirectory(Dir);
            try
            {
                foreach (SimulatedModule m in Modules)
                {
                    SimulatedModule mod = m;
                    PtyLink link = new PtyLink(m.PortPath, mod.Feed);
                    mod.Output = link.Write;
                    mod.ClientBacklog = link.ClientUnread;
                    mod.Log = s => { try { Log(s); } catch (Exception) { } };
                    links.Add(link);
                    link.Start();
                }
                PtyLink board = null;
                board = new PtyLink(BoardPath, (buf, n) => { for (int i = 0; i < n; i++) BoardPin(board, buf[i]); });
                links.Add(board);
                board.Start();
            }
            catch
            {
                Stop();
                throw;
            }
        }

        void BoardPin(PtyLink board, byte b)
        {
            int pin = (b >> 1) & 0x3F, dut = (pin + 1) / 2;
            bool driven = (b & 0x80) == 0, high = (b & 1) != 0;
            foreach (SimulatedModule m in Modules)
                if (pin % 2 == 0 && (dut == m.Index + 1 || dut > Modules.Count)) m.SetXres(driven, high);
            board.Write(new byte[] { b }); // echoed once the pin is set
        }

        /// <summary>Stops every module and socat and removes the port links: like unplugging the
        /// adapters, a client's open port then fails with I/O errors. (Module.Silent = true gives
        /// read timeouts instead.)</summary>
        public void Stop()
        {
            foreach (SimulatedModule m in Modules) m.StopTests();
            foreach (PtyLink l in links) l.Stop();
            links.Clear();
        }

        public void Dispose() { Stop(); }

        public static int Main(string[] args)
        {
            List<string> pos = new List<string>(); bool verbose = false;
            foreach (string a in args)
                if (a == "-v") verbose = true; else pos.Add(a);
            int n;
            if (pos.Count != 2 || !int.TryParse(pos[1], out n) || n < 1)
            {
                Console.Error.WriteLine("usage: DeviceStandIn.exe DIR N [-v]");
                return 2;
            }
            DeviceStandIn s = new DeviceStandIn(pos[0], n);
            if (verbose) s.Log = m => Console.Error.WriteLine(m);
            s.Start();
            foreach (SimulatedModule m in s.Modules)
                Console.WriteLine("dut" + (m.Index + 1) + " " + m.PortPath + " bdaddr " + BitConverter.ToString(m.BdAddr));
            Console.WriteLine("board " + s.BoardPath);
            Console.WriteLine("ready");
            Console.Out.Flush();
            Console.CancelKeyPress += (o, e) => s.Stop();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }

    /// <summary>One socat-joined pty pair: the client opens ClientPath, we hold ClientPath.dev.</summary>
    class PtyLink
    {
        readonly string clientPath, devPath;
        readonly Action<byte[], int> onData;
        readonly object writeLock = new object();
        Process socat;
        FileStream reader, writer, clientSide;
        Thread thread;
        volatile bool stopping;

        public PtyLink(string clientPath, Action<byte[], int> onData)
        {
            this.clientPath = clientPath;
            devPath = clientPath + ".dev";
            this.onData = onData;
        }

        public void Start()
        {
            File.Delete(clientPath);
            File.Delete(devPath);
            // A watcher subshell kills socat once this process is gone (SIGKILL, so it cannot unlink the
            // links of a newer stand-in on the same paths); exec makes socat keep the pid.
            string script = "(while kill -0 $1 2>/dev/null && kill -0 $$ 2>/dev/null; do sleep 1; done; kill -9 $$ 2>/dev/null) & "
                + "exec socat pty,raw,echo=0,link=$2 pty,raw,echo=0,link=$3";
            ProcessStartInfo psi = new ProcessStartInfo("sh", "-c \"" + script + "\" sh "
                + Process.GetCurrentProcess().Id + " \"" + clientPath + "\" \"" + devPath + "\"");
            psi.UseShellExecute = false;
            socat = Process.Start(psi);
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            while (!(File.Exists(clientPath) && File.Exists(devPath)))
            {
                if (DateTime.UtcNow > deadline || socat.HasExited)
                    throw new IOException("socat did not create " + clientPath);
                Thread.Sleep(20);
            }
            Open();
            // Held only to ask how much the client has not read yet (and so socat never sees a hang-up).
            clientSide = new FileStream(clientPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            thread = new Thread(ReadLoop) { IsBackground = true, Name = "pty " + clientPath };
            thread.Start();
        }

        void Open()
        {
            // Separate read and write streams: a single read/write FileStream on a tty writes its
            // read buffer back out.
            reader = new FileStream(devPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096);
            lock (writeLock) writer = new FileStream(devPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 4096);
        }

        void ReadLoop()
        {
            byte[] buf = new byte[4096];
            while (!stopping)
            {
                int n = 0;
                try { n = reader.Read(buf, 0, buf.Length); }
                catch (Exception) { if (stopping) return; }
                if (n > 0)
                {
                    try { onData(buf, n); } catch (Exception e) { Console.Error.WriteLine("stand-in: " + e); }
                    continue;
                }
                if (stopping) return;
                // Hang-up or error: reopen our end and go on.
                Thread.Sleep(100);
                try { CloseStreams(); Open(); } catch (Exception) { }
            }
        }

        public void Write(byte[] data)
        {
            lock (writeLock)
            {
                if (stopping || writer == null) return;
                try { writer.Write(data, 0, data.Length); writer.Flush(); }
                catch (Exception) { }
            }
        }

        [DllImport("libc", SetLastError = true)]
        static extern int ioctl(int fd, ulong request, out int value);
        const ulong FIONREAD = 0x541B;

        /// <summary>Bytes written to the client that it has not read (or could not: port closed).</summary>
        public int ClientUnread()
        {
            int n;
            try { return ioctl(clientSide.SafeFileHandle.DangerousGetHandle().ToInt32(), FIONREAD, out n) == 0 ? n : 0; }
            catch (Exception) { return 0; }
        }

        void CloseStreams()
        {
            lock (writeLock)
            {
                if (writer != null) try { writer.Dispose(); } catch (Exception) { }
                writer = null;
            }
            if (reader != null) try { reader.Dispose(); } catch (Exception) { }
        }

        public void Stop()
        {
            stopping = true;
            try { if (socat != null && !socat.HasExited) socat.Kill(); } catch (Exception) { }
            if (socat != null) socat.WaitForExit(2000);
            if (thread != null) thread.Join(2000); // socat gone: the blocked read returns
            CloseStreams();
            if (clientSide != null) try { clientSide.Dispose(); } catch (Exception) { }
            try { File.Delete(clientPath); File.Delete(devPath); } catch (Exception) { }
        }
    }
}
