/*
 * Provides a console-style command line in a RichTextBox. Text typed after a red ">>> " prompt is
 * sent on Enter through SendRequested, and replies passed to DisplayPacket appear after a blue
 * "<<< " prompt, followed by a fresh prompt. _editStart marks where editable input begins, and the
 * key and mouse handlers confine edits to the text after it. After a send, _waitingReply blocks
 * typing until a reply arrives or a 2.1 s timer fires, and _inRecvLine blocks it while a reply is
 * appended. Each user edit recolors the input's first word, and _suppressTextChanged skips that
 * during programmatic appends.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GaltaTix
{
    public sealed class CmdlinePanel : Panel
    {
        /// <summary>
        /// Setting either highlight property recolors the current input at once, but only while the
        /// user is editing, not during a reply or a wait.
        /// </summary>
        public Color CmdWordColor
        {
            get { return _cmdWordColor; }
            set
            {
                _cmdWordColor = value;
                if (_box != null && !_inRecvLine && !_waitingReply) ApplySendColorToCurrent();
            }
        }
        /// <summary>
        /// Unlike the command color, a new normal color does not recolor existing text; it applies
        /// only to text appended or typed afterwards.
        /// </summary>
        public Color NormalColor { get { return _normalColor; } set { _normalColor = value; } }
        public bool HighlightCmdWord
        {
            get { return _highlightCmdWord; }
            set
            {
                _highlightCmdWord = value;
                if (_box != null && !_inRecvLine && !_waitingReply) ApplySendColorToCurrent();
            }
        }

        /// <summary>
        /// Text of the most recent send, recalled by F3 and by the first context-menu item. It is
        /// never null, since every assignment is either sent text or a null replaced with an empty
        /// string.
        /// </summary>
        private string _lastSent = "";
        private Color _cmdWordColor = Color.LimeGreen;
        private Color _normalColor = Color.Cyan;
        private bool _highlightCmdWord = true;

        public override Color BackColor
        {
            get { return base.BackColor; }
            // Alpha is forced to 255 for both the panel and the box; for example, ARGB (128, 10,
            // 20, 30) becomes (255, 10, 20, 30).
            set { base.BackColor = ToOpaque(value); if (_box != null) _box.BackColor = ToOpaque(value); }
        }

        private static Color ToOpaque(Color c)
        {
            return c.A >= 255 ? c : Color.FromArgb(255, c.R, c.G, c.B);
        }

        public Font ContentFont
        {
            get { return _box.Font; }
            set
            {
                _box.Font = value;
                if (_box.IsHandleCreated)
                {
                    // Setting LanguageOption to 0 clears all its flags, so the box does not switch
                    // fonts on its own. It is set only once a handle exists, here and again in the
                    // HandleCreated handler.
                    try { _box.LanguageOption = (RichTextBoxLanguageOptions)0; } catch { }
                }
            }
        }

        public event Action<string> SendRequested;
        public event Action<string> LastSentChanged;

        private const string SendPrompt = ">>> ";
        private const string RecvPrompt = "<<< ";

        private readonly RichTextBox _box;
        private readonly Timer _waitTimer;
        /// <summary>
        /// Index of the first input character after the current prompt. Everything before it is
        /// history that the handlers keep from being edited.
        /// </summary>
        private int _editStart = 0;
        private bool _waitingReply = false;
        private bool _inRecvLine = false;
        private ContextMenuStrip _sendMenu = null;
        /// <summary>
        /// _inColorize stops Box_TextChanged from re-entering while it recolors.
        /// _suppressTextChanged turns that recoloring off while code appends prompts and replies.
        /// </summary>
        private bool _inColorize = false;
        private bool _suppressTextChanged = false;

        public CmdlinePanel()
        {
            BorderStyle = BorderStyle.None;
            Padding = new Padding(0);

            _box = new RichTextBox();
            _box.Dock = DockStyle.Fill;
            _box.ScrollBars = RichTextBoxScrollBars.Vertical;
            _box.WordWrap = true;
            _box.BorderStyle = BorderStyle.None;
            _box.ImeMode = ImeMode.On;
            _box.DetectUrls = false;
            ImeMode = ImeMode.On;
            _box.KeyDown += Box_KeyDown;
            _box.KeyPress += Box_KeyPress;
            _box.TextChanged += Box_TextChanged;
            _box.MouseUp += Box_MouseUp;
            _box.HandleCreated += delegate(object s, EventArgs e)
            {
                try { _box.LanguageOption = (RichTextBoxLanguageOptions)0; } catch { }
            };
            Controls.Add(_box);

            _waitTimer = new Timer();
            // If no reply arrives within 2100 ms of a send, waiting ends and a new prompt is
            // printed so the user can type again. A reply that arrives first stops the timer.
            _waitTimer.Interval = 2100;
            _waitTimer.Tick += delegate(object s, EventArgs e)
            {
                _waitTimer.Stop();
                if (_waitingReply)
                {
                    _waitingReply = false;
                    BeginNewSendLine();
                }
            };
        }

        /// <summary>
        /// Clears the box and prints the first prompt, dropping any waiting or reply state. A timer
        /// tick still pending afterwards only stops the timer, because _waitingReply is then false.
        /// </summary>
        public void InitAppearance()
        {
            _suppressTextChanged = true;
            try
            {
                _box.Clear();
                _waitingReply = false;
                _inRecvLine = false;
                AppendText(SendPrompt, Color.Red);
                _editStart = _box.TextLength;
                _box.SelectionStart = _box.TextLength;
                _box.SelectionLength = 0;
                _box.SelectionColor = _normalColor;
                _box.ScrollToCaret();
                FocusBox();
            }
            finally
            {
                _suppressTextChanged = false;
            }
        }

        public void DisplayPacket(string data)
        {
            // May be called from any thread. Off the UI thread the work is queued with
            // BeginInvoke, and the call returns before the text is shown.
            if (InvokeRequired){ BeginInvoke((Action)delegate(){ DisplayPacketCore(data); }); return; }
            DisplayPacketCore(data);
        }

        private void DisplayPacketCore(string data)
        {
            _suppressTextChanged = true;
            try
            {
                _waitTimer.Stop();
                // fromSend is true when the user was still editing rather than waiting on a send.
                // The unfinished input line is then ended before the reply: ">>> ab" plus packet
                // "ok" gives ">>> ab", "<<< ok" and a new ">>> " on three lines. After a send,
                // DoSend has already ended the line.
                bool fromSend = !_inRecvLine && !_waitingReply;
                _waitingReply = false;
                if (!_inRecvLine)
                {
                    _inRecvLine = true;
                    if (fromSend && _box.TextLength > 0)
                        AppendText(Environment.NewLine, _normalColor);
                    AppendText(RecvPrompt, Color.Blue);
                }
                AppendText(data, _normalColor);
                string soFar = _box.Text;
                // A reply that does not end in a line feed is closed with a newline, so the next
                // prompt starts on its own line.
                if (soFar.Length == 0 || soFar[soFar.Length - 1] != '\n')
                    AppendText(Environment.NewLine, _normalColor);
                _inRecvLine = false;
                BeginNewSendLine();
            }
            finally
            {
                _suppressTextChanged = false;
            }
        }

        private void BeginNewSendLine()
        {
            // The previous suppression state is restored rather than cleared. When called from
            // DisplayPacketCore or SendAutoCommandCore, their suppression therefore stays on until
            // they finish.
            bool wasSuppressed = _suppressTextChanged;
            _suppressTextChanged = true;
            try
            {
                AppendText(SendPrompt, Color.Red);
                _editStart = _box.TextLength;
                _box.SelectionStart = _box.TextLength;
                _box.SelectionLength = 0;
                _box.SelectionColor = _normalColor;
                _box.ScrollToCaret();
                FocusBox();
            }
            finally
            {
                _suppressTextChanged = wasSuppressed;
            }
        }

        private void FocusBox()
        {
            // The caret is moved to the end only when focus had to be taken; a box that already
            // has focus keeps its caret.
            if (!_box.Focused){ _box.Focus(); _box.SelectionStart = _box.TextLength; _box.SelectionLength = 0; }
        }

        /// <summary>
        /// Inserts at the end by replacing an empty selection there, colors only the inserted
        /// range, and leaves the caret at the end with nothing selected. The caller's earlier
        /// selection is not restored.
        /// </summary>
        private void AppendText(string text, Color color)
        {
            int start = _box.TextLength;
            _box.SelectionStart = start;
            _box.SelectionLength = 0;
            _box.SelectedText = text;
            if (text.Length > 0)
            {
                _box.Select(start, text.Length);
                _box.SelectionColor = color;
            }
            _box.SelectionStart = _box.TextLength;
            _box.SelectionLength = 0;
        }

        private void AppendText(string text, Color color, FontStyle style)
        {
            int start = _box.TextLength;
            _box.SelectionStart = start;
            _box.SelectionLength = 0;
            _box.SelectedText = text;
            if (text.Length > 0)
            {
                _box.Select(start, text.Length);
                _box.SelectionColor = color;
                try { _box.SelectionFont = new Font(_box.Font, style); } catch { }
            }
            _box.SelectionStart = _box.TextLength;
            _box.SelectionLength = 0;
        }

        /// <summary>
        /// Colors the input after _editStart in two passes. First all of it gets the normal color
        /// and regular style, then its first word gets the command color, bold only when
        /// highlighting is on. Does nothing when the input is empty.
        /// </summary>
        private void ApplySendColorToCurrent()
        {
            int start = _editStart;
            int total = _box.TextLength;
            int inputLen = total - start;
            if (inputLen <= 0) return;
            string inputText = _box.Text.Substring(start, inputLen);
            _box.Select(start, inputLen);
            _box.SelectionColor = _normalColor;
            try { _box.SelectionFont = new Font(_box.Font, FontStyle.Regular); } catch { }
            // w is the index of the first non-space character, and e is the index of the first
            // space after it or the input length. For "  reset 3", w = 2 and e = 7, so "reset" is
            // colored. Input made only of spaces leaves w at -1, and nothing is highlighted.
            int w = -1, e = -1;
            for (int i = 0; i < inputText.Length; i++)
            {
                if (w < 0){ if (inputText[i] != ' ') w = i; }
                else if (inputText[i] == ' '){ e = i; break; }
            }
            if (w >= 0)
            {
                if (e < 0) e = inputText.Length;
                _box.Select(start + w, e - w);
                _box.SelectionColor = _cmdWordColor;
                try { _box.SelectionFont = new Font(_box.Font, _highlightCmdWord ? FontStyle.Bold : FontStyle.Regular); } catch { }
            }
            // Ends with the caret at the end and the normal color set, so new typing does not
            // continue in the command color.
            _box.SelectionStart = _box.TextLength;
            _box.SelectionLength = 0;
            _box.SelectionColor = _normalColor;
        }

        private void Box_KeyDown(object sender, KeyEventArgs e)
        {
            // F3 replaces the current input with the last sent text, but only while editing; the
            // key is swallowed in every state.
            if (e.KeyCode == Keys.F3)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;
                if (!_inRecvLine && !_waitingReply)
                    ReplaceCurrentInput(_lastSent ?? "");
                return;
            }

            // While a reply is pending or being shown, every key except Ctrl+C (copy) is
            // swallowed.
            if (_inRecvLine || _waitingReply)
            {
                if (e.Control && e.KeyCode == Keys.C){ return; }
                e.SuppressKeyPress = true;
                e.Handled = true;
                return;
            }

            // Delete with the caret in the history would edit it, so it is dropped there.
            if (e.KeyCode == Keys.Delete && _box.SelectionStart < _editStart){ e.SuppressKeyPress = true; e.Handled = true; return; }

            // Ctrl+Z clears the current input instead of running the box's own undo.
            if (e.Control && e.KeyCode == Keys.Z)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;
                ReplaceCurrentInput("");
                return;
            }

            // Enter sends, and suppressing the key press keeps the box from inserting a line
            // break.
            if (e.KeyCode == Keys.Return)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;
                DoSend();
            }
        }

        private void Box_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Characters are blocked during a reply or a wait, and line-break characters are never
            // inserted into the input.
            if (_inRecvLine || _waitingReply){ e.Handled = true; return; }
            if (e.KeyChar == '\r' || e.KeyChar == '\n'){ e.Handled = true; return; }
            // Only the input after _editStart is edited: Backspace at the prompt or in the history
            // is dropped, and a character typed in the history goes to the end of the input.
            if (e.KeyChar == '\b'){ e.Handled = _box.SelectionStart < _editStart || (_box.SelectionStart == _editStart && _box.SelectionLength == 0); return; }
            if (!char.IsControl(e.KeyChar) && _box.SelectionStart < _editStart){ _box.SelectionStart = _box.TextLength; _box.SelectionLength = 0; }
        }

        private void Box_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right) return;
            if (_inRecvLine || _waitingReply) return;
            // The menu opens only for a right-click on the last line, at or to the right of the
            // input start with 2 pixels of slack. The caret is moved to the input start before the
            // menu is shown.
            int charIndex = _box.GetCharIndexFromPosition(e.Location);
            int line = _box.GetLineFromCharIndex(charIndex);
            int endLine = _box.GetLineFromCharIndex(_box.TextLength);
            if (line != endLine) return;
            Point sendStart = _box.GetPositionFromCharIndex(_editStart);
            if (e.X < sendStart.X - 2) return;
            ContextMenuStrip menu = BuildSendMenu();
            _box.SelectionStart = _editStart;
            _box.SelectionLength = 0;
            menu.Show(_box, e.Location);
        }

        /// <summary>
        /// Parallel to MenuKeys: index i of both arrays describes the i-th non-separator menu item.
        /// A null command means repeat the last sent text; the others insert a command word with a
        /// trailing space, ready for an argument.
        /// </summary>
        private static readonly string[] MenuCommands = new string[]
        {
            null,
            "resume ",
            "suspend ",
            "reset ",
            "delete ",
            "clrblk ",
            "setpri "
        };

        /// <summary>
        /// Localization keys for the item captions; the item at index 0 takes its caption from
        /// _lastSent instead.
        /// </summary>
        private static readonly string[] MenuKeys = new string[]
        {
            "",
            "MenuResume",
            "MenuSuspend",
            "MenuReset",
            "MenuDelete",
            "MenuClrblk",
            "MenuSetpri"
        };

        private ContextMenuStrip BuildSendMenu()
        {
            // The menu is built once, on first use. Its captions are refreshed on every open, so
            // they show the current _lastSent and the current localized text.
            if (_sendMenu == null)
            {
                _sendMenu = new ContextMenuStrip();
                _sendMenu.RenderMode = ToolStripRenderMode.System;
                var self = _sendMenu.Items.Add("");
                self.Tag = MenuCommands[0];
                self.Click += SendMenuItem_Click;
                _sendMenu.Items.Add(new ToolStripSeparator());
                for (int i = 1; i < MenuKeys.Length; i++)
                {
                    var item = _sendMenu.Items.Add("");
                    item.Tag = MenuCommands[i];
                    item.Click += SendMenuItem_Click;
                }
            }
            // mi counts only non-separator items. With the separator at index 1, the item at index
            // 2 maps to mi = 1, which is MenuKeys[1].
            int mi = 0;
            for (int i = 0; i < _sendMenu.Items.Count; i++)
            {
                if (_sendMenu.Items[i] is ToolStripSeparator) continue;
                if (mi == 0)
                    _sendMenu.Items[i].Text = _lastSent ?? "";
                else
                    _sendMenu.Items[i].Text = Localization.Get(MenuKeys[mi]);
                mi++;
            }
            return _sendMenu;
        }

        private void SendMenuItem_Click(object sender, EventArgs e)
        {
            var item = sender as ToolStripItem;
            if (item == null) return;
            if (_inRecvLine || _waitingReply) return;
            // A null Tag marks the repeat item; any other Tag replaces the input with that command
            // word.
            string cmd = item.Tag as string;
            if (cmd == null)
                ReplaceCurrentInput(_lastSent ?? "");
            else
                ReplaceCurrentInput(cmd);
            _box.Focus();
            _box.SelectionStart = _box.TextLength;
            _box.SelectionLength = 0;
        }

        private void Box_TextChanged(object sender, EventArgs e)
        {
            // Recolors only text the user edits: programmatic appends suppress this handler, and
            // the input cannot change during a reply or a wait.
            if (_inColorize || _suppressTextChanged) return;
            if (_inRecvLine || _waitingReply) return;
            _inColorize = true;
            try
            {
                // Recoloring moves the selection, so the user's caret and selection are saved
                // first and put back afterwards; a failing restore is ignored.
                int savedStart = _box.SelectionStart;
                int savedLen = _box.SelectionLength;
                ApplySendColorToCurrent();
                try { _box.Select(savedStart, savedLen); } catch { }
            }
            finally
            {
                _inColorize = false;
            }
        }

        /// <summary>
        /// Replaces everything after _editStart. Unlike DoSend it does not suppress TextChanged, so
        /// while editing, Box_TextChanged recolors the new input.
        /// </summary>
        private void ReplaceCurrentInput(string text)
        {
            _box.SelectionStart = _editStart;
            _box.SelectionLength = _box.TextLength - _editStart;
            _box.SelectedText = text;
            _box.SelectionStart = _box.TextLength;
            _box.SelectionLength = 0;
            _box.ScrollToCaret();
        }

        private void DoSend()
        {
            _suppressTextChanged = true;
            try
            {
                // Empty input is still sent, as an empty string. _lastSent and LastSentChanged are
                // updated before SendRequested fires, and both events run with TextChanged
                // suppressed.
                int len = _box.TextLength - _editStart;
                string text = len > 0 ? _box.Text.Substring(_editStart, len) : "";
                _lastSent = text;
                if (LastSentChanged != null) LastSentChanged(text);
                ApplySendColorToCurrent();
                // The newline ends the sent line, so DisplayPacketCore need not add one before the
                // reply.
                AppendText(Environment.NewLine, _normalColor);
                if (SendRequested != null) SendRequested(text);
                // Waiting starts only after SendRequested returns, and the timer is restarted from
                // the full 2100 ms.
                _waitingReply = true;
                _waitTimer.Stop();
                _waitTimer.Interval = 2100;
                _waitTimer.Start();
            }
            finally
            {
                _suppressTextChanged = false;
            }
        }

        public void SendAutoCommand(string text)
        {
            if (InvokeRequired){ BeginInvoke((Action)delegate(){ SendAutoCommandCore(text); }); return; }
            SendAutoCommandCore(text);
        }

        private void SendAutoCommandCore(string text)
        {
            _suppressTextChanged = true;
            try
            {
                // A pending wait is abandoned: the timer is stopped and a new prompt is printed,
                // so the command goes on a fresh line.
                if (_inRecvLine || _waitingReply)
                {
                    _waitTimer.Stop();
                    _waitingReply = false;
                    _inRecvLine = false;
                    BeginNewSendLine();
                }
                // The text replaces any partly typed input, then DoSend sends it, recolors it and
                // starts waiting.
                _box.SelectionStart = _editStart;
                _box.SelectionLength = _box.TextLength - _editStart;
                _box.SelectedText = text;
            }
            finally
            {
                _suppressTextChanged = false;
            }
            DoSend();
        }

        public void SetLastSent(string s) { _lastSent = s ?? ""; }

        public void ClearAll()
        {
            // Queued with BeginInvoke when called from another thread, so the clearing happens
            // later on the UI thread.
            if (InvokeRequired){ BeginInvoke((Action)delegate(){ InitAppearance(); }); return; }
            InitAppearance();
        }

        /// <summary>
        /// The first prompt is drawn only once the handle exists, and again whenever the handle is
        /// recreated.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            InitAppearance();
        }
    }
}
