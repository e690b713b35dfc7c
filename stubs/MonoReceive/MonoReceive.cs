// Stand-in for Mono only (not part of GaltaTix): raises SerialPort.DataReceived, which Mono never raises.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace GaltaTix.Stubs
{
    /// <summary>
    /// Stand-in for the part of .NET Framework's SerialPort that Mono lacks: Mono never raises
    /// DataReceived. A background thread watches the port that SerialPortManager opened and, while
    /// bytes wait on it, raises the event through Mono's own internal SerialPort.OnDataReceived, so
    /// that SerialPortManager.Port_DataReceived runs as it does on Windows. Main starts the watch
    /// over the open main windows and then runs the program's own Main. On Windows the program
    /// runs without this.
    /// </summary>
    public static class MonoReceive
    {
        private const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;

        private static readonly MethodInfo OnDataReceived = typeof(SerialPort).GetMethod(
            "OnDataReceived", Hidden, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
        private static readonly FieldInfo PortField = typeof(SerialPortManager).GetField("_port", Hidden);
        private static readonly FieldInfo SerialField = typeof(MainForm).GetField("_serial", Hidden);
        private static readonly object CharsArrived = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs),
            Hidden, null, new object[] { SerialData.Chars }, null);

        [STAThread]
        public static void Main()
        {
            Start(() => Application.OpenForms.OfType<MainForm>()
                .Select(f => (SerialPortManager)SerialField.GetValue(f)).ToList());
            typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
        }

        /// <summary>
        /// Polls every 5 ms. A list that cannot be read this time (a window opening or closing on
        /// the UI thread) is read again on the next poll.
        /// </summary>
        public static void Start(Func<IEnumerable<SerialPortManager>> managers)
        {
            var watch = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        foreach (SerialPortManager manager in managers())
                        {
                            var port = manager == null ? null : (SerialPort)PortField.GetValue(manager);
                            if (port != null && port.IsOpen && port.BytesToRead > 0)
                                OnDataReceived.Invoke(port, new[] { CharsArrived });
                        }
                    }
                    catch { }
                    Thread.Sleep(5);
                }
            });
            watch.IsBackground = true;
            watch.Name = "MonoReceive";
            watch.Start();
        }
    }
}
