using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace GaltaTix
{
    /// <summary>
    /// Task manager view over a read-only text box. It holds one task table at a time: a "&lt;&gt;"
    /// line starts a new table and replaces the previous one, and lines starting with two spaces
    /// are appended under it.
    /// </summary>
    public sealed class TaskmgrPanel : Panel
    {
        private readonly TextBox _box;

        public bool ShowTimestamp { get; set; }

        public Font ContentFont
        {
            get { return _box.Font; }
            set { _box.Font = value; }
        }

        public Color ContentForeColor
        {
            get { return _box.ForeColor; }
            set { _box.ForeColor = value; }
        }

        public override Color BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; if (_box != null) _box.BackColor = value; }
        }

        public TaskmgrPanel()
        {
            BorderStyle = BorderStyle.None;
            Padding = new Padding(0);

            _box = new TextBox();
            _box.Multiline = true;
            _box.ReadOnly = true;
            _box.WordWrap = false;
            _box.ScrollBars = ScrollBars.Both;
            _box.BorderStyle = BorderStyle.None;
            _box.Dock = DockStyle.Fill;
            Controls.Add(_box);
        }

        /// <summary>
        /// The timestamp is the arrival time of the packet's first byte, shown in front of the
        /// "&lt;&gt;" line only when both ShowTimestamp and the caller's showTimestamp are true.
        /// A continuation line is appended as it is, so the table is never rebuilt mid-way.
        /// </summary>
        public void DisplayPacket(string packet, bool showTimestamp, DateTime packetTime)
        {
            if (packet.StartsWith("<>", StringComparison.Ordinal))
            {
                string line = (ShowTimestamp && showTimestamp)
                    ? "[" + packetTime.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + "] " + packet
                    : packet;
                _box.Text = line;
                return;
            }
            _box.AppendText(_box.TextLength == 0 ? packet : Environment.NewLine + packet);
        }

        public void ClearScreen()
        {
            _box.Clear();
        }
    }
}
