using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using GaltaTix.Stubs;

namespace GaltaTix.Tests
{
    /// <summary>
    /// The device stand-in (stubs/device.py) on a pseudo-terminal linked at the given path, ended
    /// by SIGTERM so that it removes its link. Every SerialPortManager handed to Watch gets its
    /// DataReceived raised by the receive stand-in, as in the start command.
    /// </summary>
    public sealed class DeviceStandIn : IDisposable
    {
        private static readonly List<SerialPortManager> Watched = new List<SerialPortManager>();
        private readonly Process _process;
        public readonly string Path;

        static DeviceStandIn()
        {
            MonoReceive.Start(() => { lock (Watched) return Watched.ToArray(); });
        }

        public static void Watch(SerialPortManager manager)
        {
            lock (Watched) Watched.Add(manager);
        }

        public DeviceStandIn(string path, string encoding = "GB2312")
        {
            Path = path;
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(System.IO.Path.Combine(dir, "stubs", "device.py"))) dir = Directory.GetParent(dir).FullName;
            _process = Process.Start(new ProcessStartInfo("python3",
                $"\"{System.IO.Path.Combine(dir, "stubs", "device.py")}\" {path} --encoding {encoding}")
                { UseShellExecute = false, RedirectStandardOutput = true });
            _process.StandardOutput.ReadLine(); // "device on ...", once its link stands
        }

        public void Dispose()
        {
            kill(_process.Id, 15);
            _process.WaitForExit(5000);
        }

        [DllImport("libc")] private static extern int kill(int pid, int signal);
    }

    /// <summary>A bare pseudo-terminal whose far end the test writes raw bytes to.</summary>
    public sealed class Pty : IDisposable
    {
        private readonly int _master;
        public readonly string SlavePath;

        public Pty()
        {
            _master = posix_openpt(2 /* O_RDWR */ | 0x100 /* O_NOCTTY */);
            grantpt(_master);
            unlockpt(_master);
            SlavePath = Marshal.PtrToStringAnsi(ptsname(_master));
        }

        public void Write(byte[] data)
        {
            write(_master, data, (IntPtr)data.Length);
            Thread.Sleep(60);
        }

        public void Dispose() => close(_master);

        [DllImport("libc")] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] private static extern int close(int fd);
    }
}
