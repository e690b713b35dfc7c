/*
 * Runs a real SerialPortManager on the slave path of a Pty. Bytes written to the Pty are read by
 * the manager, split into lines at CR LF and decoded, and each line's text goes into a blocking
 * queue that Next drains with a timeout. The constructor wires the handler and opens the port at
 * 115200 baud, 8 data bits, one stop bit and no parity; Dispose closes the manager before the Pty.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Xunit;

namespace GaltaTix.Tests
{
    public class SerialPortManagerTests : IDisposable
    {
        private readonly Pty _pty = new Pty();
        private readonly SerialPortManager _manager = new SerialPortManager();
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

        public SerialPortManagerTests()
        {
            // Set before Open so that posted callbacks run inline on the posting thread, in
            // arrival order, with no message loop to pump.
            SerialPortManager.MainFormSyncContext = new InOrder();
            // Only the text is queued; the packet time is not checked here.
            _manager.PacketReceived += (text, time) => _lines.Add(text);
            DeviceStandIn.Watch(_manager);
            Assert.True(_manager.Open(_pty.SlavePath, 115200, 8, StopBits.One, Parity.None));
        }

        /// <summary>Delivers each line on the receiving thread, in the order the lines came.</summary>
        private sealed class InOrder : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state) => callback(state);
        }

        public void Dispose()
        {
            _manager.Dispose();
            _pty.Dispose();
        }

        /// <summary>
        /// Waits up to 3000 ms, so a line that never comes fails the test instead of hanging it.
        /// </summary>
        private string Next()
        {
            Assert.True(_lines.TryTake(out string line, 3000), "no line arrived");
            return line;
        }

        [Fact]
        public void JoinsALineSplitAcrossReadsAndSplitsTwoLinesInOneRead()
        {
            // The CR and LF arrive in different writes, and the third write already starts the
            // next line, so "hello" must be joined across reads and "wor" held back.
            _pty.Write(Encoding.ASCII.GetBytes("hel"));
            _pty.Write(Encoding.ASCII.GetBytes("lo\r"));
            _pty.Write(Encoding.ASCII.GetBytes("\nwor"));
            Assert.Equal("hello", Next());
            // Two CR LF in a row give an empty line, and a lone CR inside "a\rb" stays as text:
            // only the CR LF pair ends a line.
            _pty.Write(Encoding.ASCII.GetBytes("ld\r\n\r\na\rb\r\n"));
            Assert.Equal("world", Next());
            Assert.Equal("", Next());
            Assert.Equal("a\rb", Next());
        }

        [Fact]
        public void AFullBufferWithNoCrLfGoesOutAsOneLineAndReceptionGoesOn()
        {
            // 65536 bytes with no terminator must come out as one line of exactly that length, and
            // the text after it still splits normally.
            _pty.Write(Encoding.ASCII.GetBytes(new string('x', 65536) + "after\r\n"));
            Assert.Equal(new string('x', 65536), Next());
            Assert.Equal("after", Next());
        }

        [Fact]
        public void DecodesGb2312AndUtf8()
        {
            // Decoded as GB2312 without EncodingName being set; the later change to UTF-8 applies
            // to the bytes read after it.
            _pty.Write(Encoding.GetEncoding("GB2312").GetBytes("计数=1\r\n"));
            Assert.Equal("计数=1", Next());
            _manager.EncodingName = "UTF-8";
            _pty.Write(Encoding.UTF8.GetBytes("计数=2\r\n"));
            Assert.Equal("计数=2", Next());
        }
    }
}
