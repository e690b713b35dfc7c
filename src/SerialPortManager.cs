/*
 * Opens a serial port, sends text in a selectable encoding, and splits received bytes into CR LF
 * terminated lines that are raised as PacketReceived events, each with the time its first byte was
 * seen. Port_DataReceived runs on the port's background thread and appends available bytes to a
 * shared buffer under _lock. It then calls ExtractPackets, which repeatedly uses TryTakePacket to
 * cut one line off the front of the buffer, and PostPacket decodes each line and posts the event
 * through MainFormSyncContext. Send and SendRaw write nothing until Open has succeeded, and Close
 * clears the buffer and its timestamp.
 */
using System;
using System.IO.Ports;
using System.Text;

namespace GaltaTix
{
    public sealed class SerialPortManager : IDisposable
    {
        // 协议尾：0x0D 0x0A
        private static readonly byte[] Tail = new byte[] { 0x0D, 0x0A };

        private SerialPort _port;
        /// <summary>
        /// Accumulates bytes until a CR LF pair arrives; once full with no CR LF, its bytes are
        /// handed on as one line, so a 65536-byte run with no CR LF does not stall reception.
        /// </summary>
        private readonly byte[] _rxBuffer = new byte[65536];
        /// <summary>
        /// Count of valid bytes at the front of _rxBuffer; read and changed only under _lock,
        /// together with _packetStartTime.
        /// </summary>
        private int _rxLen = 0;
        // 当前数据包第一个字节到达时的墙钟时间（收到下一包时清除为 DateTime.MinValue）
        private DateTime _packetStartTime = DateTime.MinValue;
        /// <summary>
        /// Guards _rxBuffer, _rxLen and _packetStartTime, which both the DataReceived thread and
        /// Close touch.
        /// </summary>
        private readonly object _lock = new object();

        public bool IsOpen => _port != null && _port.IsOpen;
        public string PortName { get; private set; }

        /// <summary>
        /// Raised with the decoded line (CR LF removed) and its first-byte time, posted through
        /// MainFormSyncContext rather than invoked on the port thread.
        /// </summary>
        public event Action<string, DateTime> PacketReceived;

        // MainForm 将其 SynchronizationContext 赋值到此处，
        // 使管理器能够在 UI 线程上调用回调而无需改动调用方代码。
        internal static System.Threading.SynchronizationContext MainFormSyncContext;

        private string _encodingName = "GB2312";
        /// <summary>
        /// Only "UTF-8" (in any letter case) changes what GetEncoding returns; any other value
        /// still yields GB2312.
        /// </summary>
        public string EncodingName
        {
            get => _encodingName;
            set => _encodingName = value;
        }

        public SerialPortManager()
        {
        }

        public bool Open(string portName, int baudRate, int dataBits, StopBits stopBits, Parity parity)
        {
            // Releases any previously opened port first, so calling Open again switches ports
            // without keeping the old one open.
            Close();
            try
            {
                _port = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
                _port.ReadBufferSize = 8192;
                _port.WriteBufferSize = 8192;
                _port.DtrEnable = true;               // 大多数MCU需要DTR置高
                _port.RtsEnable = true;
                _port.Handshake = Handshake.None;
                // SerialPort raises DataReceived on a secondary thread, so Port_DataReceived never
                // runs on the caller's thread.
                _port.DataReceived += Port_DataReceived;
                _port.Open();
                System.Threading.Thread.Sleep(100);   // 让MCU有时间完成初始化
                // Drops whatever arrived during the 100 ms wait; a failure here is ignored and the
                // port still counts as open.
                try { _port.DiscardInBuffer(); } catch { }
                PortName = portName;
                return true;
            }
            catch
            {
                // Any failure while constructing or opening undoes the partial setup and reports
                // false; PortName keeps its previous value.
                Close();
                return false;
            }
        }

        public void Close()
        {
            if (_port != null)
            {
                try
                {
                    // A port that never opened or was closed by the driver is released too.
                    _port.DataReceived -= Port_DataReceived;
                    if (_port.IsOpen) _port.Close();
                    _port.Dispose();
                }
                catch { }
                _port = null;
            }

            // Clears partial bytes from the old session so they cannot prefix the first line of
            // the next one.
            lock (_lock)
            {
                _rxLen = 0;
                _packetStartTime = DateTime.MinValue;
            }
        }

        // 发送：text 自动补 CRLF
        public void Send(string text)
        {
            if (!IsOpen) return;
            try
            {
                var enc = GetEncoding();
                string toSend = text;
                // Example: "AT" and "AT\n" both go out as "AT\r\n", because all trailing LF
                // characters are trimmed before CR LF is added; text already ending in CR LF is
                // sent unchanged.
                if (!toSend.EndsWith("\r\n"))
                {
                    if (toSend.EndsWith("\n")) toSend = toSend.TrimEnd('\n');
                    toSend += "\r\n";
                }
                byte[] data = enc.GetBytes(toSend);
                _port.Write(data, 0, data.Length);
            }
            catch { }
        }

        // 原样发送：不进行任何CRLF添加或换行符替换，直接按原字符串编码
        public void SendRaw(string text)
        {
            if (!IsOpen) return;
            try
            {
                var enc = GetEncoding();
                byte[] data = enc.GetBytes(text);
                _port.Write(data, 0, data.Length);
            }
            catch { }
        }

        private Encoding GetEncoding()
        {
            if (string.Equals(EncodingName, "UTF-8", StringComparison.OrdinalIgnoreCase))
                return new UTF8Encoding(false); // 不带BOM
            // Any name other than UTF-8 selects GB2312; if that code page cannot be loaded, the
            // platform default encoding is used.
            try { return Encoding.GetEncoding("GB2312"); } catch { return Encoding.Default; }
        }

        // 串口收到数据是在后台线程，尽量快速提取完整行，避免丢包
        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (_port == null || !_port.IsOpen) return;
            try
            {
                // Drains the driver in a loop, because one event can cover several arrivals and
                // more bytes may come in while lines are being posted.
                while (true)
                {
                    int avail = _port.BytesToRead;
                    if (avail <= 0) break;

                    lock (_lock)
                    {
                        // 记录本批数据中第一个字节的到达时刻
                        bool isFirstChunk = _rxLen == 0;
                        // When the buffer is full, capacity is zero and nothing is read;
                        // TryTakePacket then empties the buffer as one line so the next pass can
                        // read again.
                        int capacity = _rxBuffer.Length - _rxLen;
                        int toRead = avail < capacity ? avail : capacity;
                        if (toRead > 0)
                        {
                            // Read may return fewer bytes than asked for.
                            _rxLen += _port.Read(_rxBuffer, _rxLen, toRead);
                            // 只有累积缓冲区从空开始本次读取，才更新时间戳
                            if (isFirstChunk)
                                _packetStartTime = DateTime.Now;
                        }
                    }
                    // Runs outside the lock; TryTakePacket takes the lock itself for each line.
                    ExtractPackets();
                }
            }
            catch
            {
                // 串口被关闭时可能抛异常
            }
        }

        private void ExtractPackets()
        {
            while (true)
            {
                // 从缓冲区中提取完整数据包，每找到一个就交付一次
                byte[] packet = TryTakePacket(out var firstByteTime);
                if (packet == null) break;
                PostPacket(packet, firstByteTime);
            }
        }

        private byte[] TryTakePacket(out DateTime packetStartTime)
        {
            packetStartTime = DateTime.MinValue;
            lock (_lock)
            {
                // Example: a buffer holding "AB\r\nCDE" (_rxLen 7) gives idx 2. The method returns
                // "AB", consumes 4 bytes and moves "CDE" to the front, leaving _rxLen at 3.
                int idx = IndexOfTail(_rxBuffer, _rxLen);
                int tail = Tail.Length;
                // A full buffer with no CR LF is taken out whole as one line, so reading goes on.
                if (idx < 0 && _rxLen == _rxBuffer.Length) { idx = _rxLen; tail = 0; }
                if (idx < 0) return null;

                packetStartTime = _packetStartTime;
                var pkt = new byte[idx];
                Array.Copy(_rxBuffer, pkt, idx);

                int consumed = idx + tail;
                int remain = _rxLen - consumed;
                if (remain > 0)
                {
                    Array.Copy(_rxBuffer, consumed, _rxBuffer, 0, remain);
                    // 剩余数据属于下一包，重置其起始时间为当前保守估计值
                    _packetStartTime = DateTime.Now;
                }
                else
                {
                    _packetStartTime = DateTime.MinValue;
                }
                _rxLen = remain;
                return pkt;
            }
        }

        /// <summary>
        /// Returns the index of the CR in the first CR LF within the first len bytes, or -1.
        /// Stopping at len - 2 keeps buf[i + 1] inside the valid data. Example: "AB\r\n" with len 4
        /// returns 2.
        /// </summary>
        private static int IndexOfTail(byte[] buf, int len)
        {
            if (len < Tail.Length) return -1;
            int last = len - Tail.Length;
            for (int i = 0; i <= last; i++)
            {
                if (buf[i] == 0x0D && buf[i + 1] == 0x0A)
                    return i;
            }
            return -1;
        }

        private void PostPacket(byte[] data, DateTime packetTime)
        {
            try
            {
                // The encoding is looked up when the line is posted, so a change to EncodingName
                // also applies to lines still waiting in the buffer.
                var enc = GetEncoding();
                string text = enc.GetString(data);
                // 去掉多余的\r（万一数据里出现CRLF）
                text = text.TrimEnd('\r');
                // 通过 SynchronizationContext 派发到UI线程（串口DataReceived不在UI线程）
                if (PacketReceived != null)
                {
                    // The lambda captures text and packetTime; the handler is read again on the UI
                    // thread, so a handler removed before the post runs receives nothing.
                    MainFormSyncContext.Post(_ => PacketReceived?.Invoke(text, packetTime), null);
                }
            }
            catch { }
        }

        public void Dispose()
        {
            // Same as Close; the instance can be opened again afterwards.
            Close();
        }
    }
}
