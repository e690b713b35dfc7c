/*
 * Main window of a serial terminal that splits incoming text between a task-manager pane, a
 * command-line pane and a separate printf window, and keeps persisted appearance and port settings
 * in one Settings object. The constructor loads settings, applies language and appearance, then
 * wires the serial manager's PacketReceived to OnPacketReceived, which sorts each packet by its
 * prefix. Opening the port starts a short resync phase that drops the first packet or waits
 * ResyncTimeoutMs, then may auto-send "taskmgr". Closing while taskmgr runs sends "exit" and waits
 * for an "ACK:" reply or a one-second timer, whichever comes first. The printf window is kept
 * beside the main form and follows its moves through a stored offset.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GaltaTix
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Milliseconds the resync timer waits after an open for a first packet before treating the
        /// line as quiet.
        /// </summary>
        private const int ResyncTimeoutMs = 30;

        /// <summary>
        /// Armed waits for the first packet or the timer; Filter drops continuation lines until a
        /// "&lt;&gt;" taskmgr line arrives; Normal routes everything.
        /// </summary>
        private enum ResyncPhase { Armed, Filter, Normal }

        /// <summary>
        /// Win32 z-order call; with hWndInsertAfter set to the main form's handle it puts the
        /// printf window directly behind the main form.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(
            IntPtr hWnd,
            IntPtr hWndInsertAfter,
            int X,
            int Y,
            int cx,
            int cy,
            uint uFlags
        );

        /// <summary>
        /// SWP_NOMOVE, SWP_NOSIZE and SWP_NOACTIVATE together make SetWindowPos change only
        /// z-order, without moving, resizing or focusing.
        /// </summary>
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOACTIVATE = 0x0010;
        /// <summary>
        /// Pixels between the main form's right edge and the printf window when it is snapped
        /// beside it.
        /// </summary>
        private const int PrintfFormGap = 8;
        /// <summary>
        /// How long ClosePort waits for an "ACK:" reply to "exit" before closing the port anyway.
        /// </summary>
        private const int ExitAckTimeoutMs = 1000;

        /// <summary>
        /// Single settings instance shared with PrintfForm and SerialSettingsForm; every change
        /// here is followed by Save().
        /// </summary>
        private readonly Settings _settings;
        private readonly SerialPortManager _serial;

        /// <summary>
        /// True once "taskmgr" has been sent and no "exit" since; drives whether closing needs the
        /// exit handshake.
        /// </summary>
        private bool _taskmgrActive;
        private bool _cmdlineCollapsed;
        /// <summary>
        /// Splitter distance saved when the command-line pane collapses; -1 means nothing to
        /// restore.
        /// </summary>
        private int _cmdlinePrevDistance = -1;
        /// <summary>
        /// Starts as Normal so packets arriving before any open are routed without filtering.
        /// </summary>
        private ResyncPhase _resyncPhase = ResyncPhase.Normal;
        private readonly System.Windows.Forms.Timer _resyncTimer = new System.Windows.Forms.Timer();
        private readonly System.Windows.Forms.Timer _exitTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Whether the current resync should send "taskmgr" when it ends; only a fresh open sets
        /// it.
        /// </summary>
        private bool _resyncAutoTaskmgr;
        private PrintfForm _printfForm;
        /// <summary>
        /// Printf window position relative to the main form's top-left, used by
        /// FollowMovePrintfForm.
        /// </summary>
        private Point _printfOffset;
        /// <summary>
        /// Set while the main form is maximized so moves are not followed and the offset is
        /// recomputed after restore.
        /// </summary>
        private bool _printfRestorePending;
        /// <summary>
        /// Guards the printf LocationChanged handler so programmatic moves do not overwrite
        /// _printfOffset.
        /// </summary>
        private bool _printfFollowMove;
        /// <summary>
        /// True between sending "exit" on close and finishing the close via ACK or timeout.
        /// </summary>
        private bool _exitPending;

        public MainForm()
        {
            // Settings and language must be ready before InitializeComponent and ApplyTexts read
            // them.
            _settings = Settings.Load();
            Localization.SetLanguage(_settings.Language);
            // Created here on the UI thread and assigned before the first SerialPortManager is
            // constructed; a WindowsFormsSynchronizationContext posts work back to this thread.
            SerialPortManager.MainFormSyncContext = new WindowsFormsSynchronizationContext();

            InitializeComponent();
            LoadIcon();
            ApplyTexts();
            ApplyAppearance();

            // Created after ApplyTexts, so UpdateOpenCloseButton must tolerate a null _serial
            // during construction.
            _serial = new SerialPortManager();
            _serial.EncodingName = _settings.EncodingName;
            _serial.PacketReceived += OnPacketReceived;

            cmdlinePanel.SendRequested += OnCmdlineSend;
            cmdlinePanel.LastSentChanged += OnLastSentChanged;
            // Restores the last sent command line from the previous session.
            cmdlinePanel.SetLastSent(_settings.LastSent);

            _resyncTimer.Tick += ResyncTimer_Tick;
            _exitTimer.Tick += ExitTimer_Tick;

            // Port is closed at this point, so the button shows the localized "Open" text.
            UpdateOpenCloseButton();
            UpdateStatus(Localization.Get("StatusBarReady"));
        }

        /// <summary>
        /// Loads the embedded icon stream if present; a missing resource or a load failure leaves
        /// the default form icon.
        /// </summary>
        private void LoadIcon()
        {
            try
            {
                var asm = System.Reflection.Assembly.GetExecutingAssembly();
                using (var s = asm.GetManifestResourceStream("IxroTro.ico"))
                {
                    if (s != null)
                    {
                        Icon = new Icon(s);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Re-applies every localized caption; called at start-up and after each language switch so
        /// menus, headers and the printf window update together.
        /// </summary>
        private void ApplyTexts()
        {
            Text = Localization.Get("AppTitle") + " v" + Application.ProductVersion;

            miTopMost.Text = Localization.Get("TopMost");
            miLanguage.Text = Localization.Get("Language");
            miLangZh.Text = Localization.Get("Chinese");
            miLangEn.Text = Localization.Get("English");
            // Exactly one language item is checked, matching Localization.Current.
            miLangZh.Checked = (Localization.Current == Localization.Lang.Zh);
            miLangEn.Checked = (Localization.Current == Localization.Lang.En);
            miHelp.Text = Localization.Get("Help");
            miHelpUsage.Text = Localization.Get("HelpUsage");
            miHelpNotes.Text = Localization.Get("HelpNotes");

            chkTaskmgrTimestamp.Text = " " + Localization.Get("ShowTimestamp");
            // Assigning Checked raises CheckedChanged when the value differs, which writes the
            // same value back and saves.
            chkTaskmgrTimestamp.Checked = _settings.TaskmgrShowTimestamp;
            lblTaskmgrTitle.Text = Localization.Get("TaskmgrTitle");
            ddbtnTaskmgrSpeed.Text = Localization.Get("UpdateSpeed");
            lblCmdlineTitle.Text = Localization.Get("CmdlineTitle");
            UpdateCmdlineCollapseText();
            btnTaskmgrFont.Text = Localization.Get("Font");
            btnTaskmgrBg.Text = Localization.Get("Bg");
            btnTaskmgrClear.Text = Localization.Get("ClearScreen");
            btnCmdlineFont.Text = Localization.Get("Font");
            btnCmdlineBg.Text = Localization.Get("Bg");
            miRestoreTaskmgrFont.Text = Localization.Get("RestoreDefaultFont");
            miRestoreTaskmgrBg.Text = Localization.Get("RestoreDefaultBg");
            miRestoreCmdlineFont.Text = Localization.Get("RestoreDefaultFont");
            miRestoreCmdlineBg.Text = Localization.Get("RestoreDefaultBg");
            btnCmdlineClear.Text = Localization.Get("ClearScreen");
            btnSerialSettings.Text = Localization.Get("SerialSettings");
            UpdateOpenCloseButton();

            if (_printfForm != null && !_printfForm.IsDisposed) _printfForm.ApplyTexts();

            taskmgrPanel.ShowTimestamp = _settings.TaskmgrShowTimestamp;
        }

        /// <summary>
        /// Pushes the stored colors and fonts into both panes; each appearance change saves
        /// settings first and then calls this.
        /// </summary>
        private void ApplyAppearance()
        {
            taskmgrPanel.BackColor = _settings.TaskmgrBackColor;
            taskmgrPanel.ContentFont = _settings.TaskmgrFont;
            taskmgrPanel.ContentForeColor = _settings.TaskmgrForeColor;
            taskmgrPanel.ShowTimestamp = _settings.TaskmgrShowTimestamp;

            cmdlinePanel.BackColor = _settings.CmdlineBackColor;
            cmdlinePanel.ContentFont = _settings.CmdlineFont;
            cmdlinePanel.CmdWordColor = _settings.CmdlineSendColor;
            cmdlinePanel.NormalColor = _settings.CmdlineRecvColor;
            cmdlinePanel.HighlightCmdWord = _settings.CmdlineHighlightCmdWord;

            // The split container takes the taskmgr background so the splitter bar shows the same
            // color.
            splitMain.BackColor = _settings.TaskmgrBackColor;
        }

        private void UpdateOpenCloseButton()
        {
            // _serial is null while the constructor runs ApplyTexts, so the null check makes the
            // button show "Open" then.
            btnOpenClose.Text = (_serial != null && _serial.IsOpen)
                ? Localization.Get("Close")
                : Localization.Get("Open");
        }

        private void UpdateStatus(string text)
        {
            lblStatus.Text = text;
        }

        private void btnTaskmgrClear_Click(object sender, EventArgs e)
        {
            taskmgrPanel.ClearScreen();
        }

        private void btnCmdlineClear_Click(object sender, EventArgs e)
        {
            cmdlinePanel.ClearAll();
        }

        /// <summary>
        /// Restores the taskmgr pane's default font and text color, persists them and repaints both
        /// panes.
        /// </summary>
        private void RestoreTaskmgrFont()
        {
            _settings.TaskmgrForeColor = Color.White;
            _settings.TaskmgrFont = new Font("隶书", 12f, FontStyle.Regular, GraphicsUnit.Point);
            _settings.Save();
            ApplyAppearance();
        }

        private void RestoreTaskmgrBg()
        {
            _settings.TaskmgrBackColor = Color.FromArgb(0, 55, 111);
            _settings.Save();
            ApplyAppearance();
        }

        private void miRestoreTaskmgrFont_Click(object sender, EventArgs e) { RestoreTaskmgrFont(); }
        private void miRestoreTaskmgrBg_Click(object sender, EventArgs e) { RestoreTaskmgrBg(); }

        /// <summary>
        /// Resets all command-line colors, font and keyword highlighting, then saves and re-applies
        /// appearance.
        /// </summary>
        private void RestoreCmdlineFont()
        {
            _settings.CmdlineForeColor = Color.LimeGreen;
            _settings.CmdlineSendColor = Color.FromArgb(0, 255, 255);
            _settings.CmdlineRecvColor = Color.FromArgb(192, 192, 192);
            _settings.CmdlineFont = new Font("Consolas", 11f, FontStyle.Regular, GraphicsUnit.Point);
            _settings.CmdlineHighlightCmdWord = true;
            _settings.Save();
            ApplyAppearance();
        }

        private void RestoreCmdlineBg()
        {
            _settings.CmdlineBackColor = Color.Black;
            _settings.Save();
            ApplyAppearance();
        }

        private void miRestoreCmdlineFont_Click(object sender, EventArgs e) { RestoreCmdlineFont(); }
        private void miRestoreCmdlineBg_Click(object sender, EventArgs e) { RestoreCmdlineBg(); }

        private void btnCmdlineCollapse_Click(object sender, EventArgs e)
        {
            ToggleCmdlineCollapse();
        }

        /// <summary>
        /// Collapsing remembers the splitter distance before hiding Panel2; expanding shows it
        /// again and restores that distance.
        /// </summary>
        private void ToggleCmdlineCollapse()
        {
            if (!_cmdlineCollapsed)
            {
                _cmdlinePrevDistance = splitMain.SplitterDistance;
                splitMain.Panel2Collapsed = true;
                _cmdlineCollapsed = true;
            }
            else
            {
                splitMain.Panel2Collapsed = false;
                if (_cmdlinePrevDistance >= 0)
                {
                    // SplitterDistance throws if the value no longer fits the panel minimum sizes
                    // (for example after the window shrank), so a failed restore keeps the default
                    // position.
                    try { splitMain.SplitterDistance = _cmdlinePrevDistance; } catch { }
                }
                _cmdlineCollapsed = false;
            }
            UpdateCmdlineCollapseText();
        }

        private void UpdateCmdlineCollapseText()
        {
            // Up arrow when the pane is hidden, down arrow when it is shown.
            btnCmdlineCollapse.Text = _cmdlineCollapsed ? "▴" : "▾";
        }

        /// <summary>
        /// Maps the clicked speed item to a "taskmgr /s=N" command with N in milliseconds, e.g. the
        /// "1s" item sends "taskmgr /s=1000".
        /// </summary>
        private void miSpeed_Click(object sender, EventArgs e)
        {
            string cmd;
            if (sender == miSpeed100) cmd = "taskmgr /s=100";
            else if (sender == miSpeed200) cmd = "taskmgr /s=200";
            else if (sender == miSpeed250) cmd = "taskmgr /s=250";
            else if (sender == miSpeed500) cmd = "taskmgr /s=500";
            else if (sender == miSpeed1000) cmd = "taskmgr /s=1000";
            else if (sender == miSpeed2000) cmd = "taskmgr /s=2000";
            else return;

            // Clearing all six first keeps a single checked item, like a radio group.
            miSpeed100.Checked = false;
            miSpeed200.Checked = false;
            miSpeed250.Checked = false;
            miSpeed500.Checked = false;
            miSpeed1000.Checked = false;
            miSpeed2000.Checked = false;
            ((ToolStripMenuItem)sender).Checked = true;
            // Sent through the command-line pane rather than directly, so it goes through that
            // pane's own send path.
            cmdlinePanel.SendAutoCommand(cmd);
        }

        /// <summary>
        /// CheckOnClick has already toggled Checked, so TopMost follows the new state, and the
        /// printf window copies it.
        /// </summary>
        private void miTopMost_Click(object sender, EventArgs e)
        {
            TopMost = miTopMost.Checked;
            ApplyPrintfTopMost();
            if (miTopMost.Checked)
            {
                miTopMost.BackColor = Color.FromArgb(0, 55, 111);
                miTopMost.ForeColor = Color.White;
            }
            else
            {
                miTopMost.BackColor = Color.Empty;
                miTopMost.ForeColor = Color.Empty;
            }
        }

        /// <summary>
        /// Keeps the printf window's TopMost equal to the main form's, so neither hides the other
        /// when pinned.
        /// </summary>
        private void ApplyPrintfTopMost()
        {
            if (_printfForm != null && !_printfForm.IsDisposed) _printfForm.TopMost = TopMost;
        }

        /// <summary>
        /// Used when the printf window is maximized without an owner, to keep it behind the main
        /// form.
        /// </summary>
        private void SetPrintfBelowMainForm()
        {
            if (_printfForm == null || _printfForm.IsDisposed || IsDisposed) return;
            SetWindowPos(_printfForm.Handle, Handle, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
        }

        /// <summary>
        /// Creates the printf window on first use or after it was closed; a visible window is
        /// re-snapped and focused, a hidden one is snapped and shown owned by this form.
        /// </summary>
        private void btnPrintf_Click(object sender, EventArgs e)
        {
            if (_printfForm == null || _printfForm.IsDisposed)
            {
                _printfForm = new PrintfForm(_settings);
                HookPrintfFormEvents();
            }
            if (_printfForm.Visible)
            {
                PositionPrintfForm();
                _printfForm.Activate();
                return;
            }
            PositionPrintfForm();
            _printfForm.Show(this);
        }

        /// <summary>
        /// Called once per new PrintfForm; the handlers read the _printfForm field, so they act on
        /// whichever instance is current.
        /// </summary>
        private void HookPrintfFormEvents()
        {
            _printfForm.LocationChanged += (s, ev) =>
            {
                // Only user moves of a normal-state window update the offset; MovePrintfForm sets
                // _printfFollowMove to skip its own moves.
                if (!_printfFollowMove && _printfForm != null && !_printfForm.IsDisposed
                    && _printfForm.WindowState == FormWindowState.Normal)
                    _printfOffset = new Point(_printfForm.Left - Left, _printfForm.Top - Top);
            };
            // A closed printf window must not leave the main form waiting for a restore.
            _printfForm.FormClosed += (s, ev) => { _printfRestorePending = false; };
            _printfForm.SizeChanged += (s, ev) =>
            {
                if (_printfForm == null || _printfForm.IsDisposed || IsDisposed) return;
                // An owned window always stays above its owner, so a maximized printf window would
                // cover the main form; releasing the owner lets it sit behind.
                if (_printfForm.WindowState == FormWindowState.Maximized)
                {
                    if (_printfForm.Owner != null) _printfForm.Owner = null;
                    Activate();
                    SetPrintfBelowMainForm();
                    // Re-checked after pending messages run, because activation and z-order set
                    // during the resize can be undone by the maximize that is still in progress.
                    MethodInvoker refuseMax = delegate
                    {
                        if (_printfForm != null && !_printfForm.IsDisposed && !IsDisposed
                            && _printfForm.WindowState == FormWindowState.Maximized)
                        {
                            Activate();
                            SetPrintfBelowMainForm();
                        }
                    };
                    BeginInvoke(refuseMax);
                    return;
                }
                // Once the printf window is out of the maximized state it is re-owned, raised and
                // given the main form's TopMost again.
                if (_printfForm.Owner == null)
                {
                    _printfForm.Owner = this;
                    _printfForm.BringToFront();
                    ApplyPrintfTopMost();
                }
            };
        }

        /// <summary>
        /// Snaps the printf window to the main form's right edge, clamped into the screen's working
        /// area. Example: main Right 1000, printf width 400, work right 1366 gives left 1008; 1408
        /// exceeds 1366, so left becomes 966.
        /// </summary>
        private void PositionPrintfForm()
        {
            if (_printfForm == null || _printfForm.IsDisposed) return;
            // Minimized or maximized printf windows are not moved.
            if (_printfForm.WindowState != FormWindowState.Normal) return;

            var work = Screen.GetWorkingArea(this);
            int left = Right + PrintfFormGap;
            if (left + _printfForm.Width > work.Right) left = work.Right - _printfForm.Width;
            if (left < work.Left) left = work.Left;
            int top = Top;
            if (top + _printfForm.Height > work.Bottom)
                top = work.Bottom - _printfForm.Height;
            if (top < work.Top) top = work.Top;

            MovePrintfForm(left, top);
            // Records the offset actually reached after clamping, so later follow-moves start from
            // the snapped position.
            _printfOffset = new Point(_printfForm.Left - Left, _printfForm.Top - Top);
        }

        /// <summary>
        /// While the main form is in normal state and not returning from maximize, every move drags
        /// the visible printf window along.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            if (WindowState == FormWindowState.Normal && !_printfRestorePending
                && _printfForm != null && !_printfForm.IsDisposed && _printfForm.Visible)
                FollowMovePrintfForm();
        }

        /// <summary>
        /// Handles the main form changing window state or size while the printf window is visible.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (_printfForm == null || _printfForm.IsDisposed || !_printfForm.Visible) return;

            if (WindowState == FormWindowState.Maximized)
            {
                // A printf window that was released for its own maximize is re-owned when the main
                // form maximizes, unless it is still maximized.
                if (_printfForm.Owner == null && _printfForm.WindowState != FormWindowState.Maximized)
                {
                    _printfForm.Owner = this;
                    _printfForm.BringToFront();
                    ApplyPrintfTopMost();
                }
                _printfRestorePending = true;
                return;
            }
            // Minimized state falls through both branches and changes nothing.
            if (WindowState == FormWindowState.Normal)
            {
                // After a restore from maximize the printf window keeps where it is; the offset is
                // recomputed after pending layout messages instead of re-snapping.
                if (_printfRestorePending)
                {
                    _printfRestorePending = false;
                    BeginInvoke(new Action(UpdatePrintfOffset));
                    return;
                }
                // A plain resize in normal state re-snaps the printf window to the new right edge.
                PositionPrintfForm();
            }
        }

        private void UpdatePrintfOffset()
        {
            if (_printfForm == null || _printfForm.IsDisposed) return;
            _printfOffset = new Point(_printfForm.Left - Left, _printfForm.Top - Top);
        }

        /// <summary>
        /// Applies the stored offset to the main form's new position, then clamps into the working
        /// area like PositionPrintfForm; the offset itself is left unchanged.
        /// </summary>
        private void FollowMovePrintfForm()
        {
            if (_printfForm == null || _printfForm.IsDisposed) return;
            if (_printfForm.WindowState != FormWindowState.Normal) return;

            var work = Screen.GetWorkingArea(this);
            int left = Left + _printfOffset.X;
            int top = Top + _printfOffset.Y;
            if (left + _printfForm.Width > work.Right) left = work.Right - _printfForm.Width;
            if (left < work.Left) left = work.Left;
            if (top + _printfForm.Height > work.Bottom) top = work.Bottom - _printfForm.Height;
            if (top < work.Top) top = work.Top;
            MovePrintfForm(left, top);
        }

        /// <summary>
        /// Sets both coordinates inside the follow flag; the finally clears it even if a setter
        /// throws.
        /// </summary>
        private void MovePrintfForm(int left, int top)
        {
            _printfFollowMove = true;
            try
            {
                _printfForm.Left = left;
                _printfForm.Top = top;
            }
            finally
            {
                _printfFollowMove = false;
            }
        }

        /// <summary>
        /// Language switches save the choice and re-run ApplyTexts; both items follow the same
        /// order.
        /// </summary>
        private void miLangZh_Click(object sender, EventArgs e)
        {
            _settings.Language = "zh";
            Localization.SetLanguage("zh");
            _settings.Save();
            ApplyTexts();
        }

        private void miLangEn_Click(object sender, EventArgs e)
        {
            _settings.Language = "en";
            Localization.SetLanguage("en");
            _settings.Save();
            ApplyTexts();
        }

        private void miHelpUsage_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, Localization.Get("HelpContent"),
                Localization.Get("AppTitle") + " - " + Localization.Get("HelpUsage"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void miHelpNotes_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, Localization.Get("HelpNotesContent"),
                Localization.Get("AppTitle") + " - " + Localization.Get("HelpNotes"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Persists the checkbox and forwards it to the taskmgr pane; OnPacketReceived still forces
        /// timestamps on "&lt;&gt;" lines.
        /// </summary>
        private void chkTaskmgrTimestamp_CheckedChanged(object sender, EventArgs e)
        {
            _settings.TaskmgrShowTimestamp = chkTaskmgrTimestamp.Checked;
            taskmgrPanel.ShowTimestamp = _settings.TaskmgrShowTimestamp;
            _settings.Save();
        }

        /// <summary>
        /// The taskmgr font dialog also edits the text color; settings change only when the dialog
        /// returns OK.
        /// </summary>
        private void btnTaskmgrFont_Click(object sender, EventArgs e)
        {
            using (var fd = new TaskmgrFontDialogEx())
            {
                fd.Font = _settings.TaskmgrFont;
                fd.Color = _settings.TaskmgrForeColor;
                fd.ShowColor = true;
                fd.ShowEffects = true;
                fd.AllowVerticalFonts = false;
                fd.FontMustExist = true;
                if (fd.ShowDialog(this) == DialogResult.OK)
                {
                    _settings.TaskmgrFont = fd.Font;
                    _settings.TaskmgrForeColor = fd.Color;
                    _settings.Save();
                    ApplyAppearance();
                }
            }
        }

        private void btnTaskmgrBg_Click(object sender, EventArgs e)
        {
            using (ColorDialog cd = new ColorDialog())
            {
                cd.FullOpen = true;
                cd.Color = _settings.TaskmgrBackColor;
                if (cd.ShowDialog(this) == DialogResult.OK)
                {
                    _settings.TaskmgrBackColor = cd.Color;
                    _settings.Save();
                    ApplyAppearance();
                }
            }
        }

        /// <summary>
        /// The command-line dialog hides the standard color box and edits its own two colors and
        /// the highlight flag instead.
        /// </summary>
        private void btnCmdlineFont_Click(object sender, EventArgs e)
        {
            using (var fd = new CmdlineFontDialogEx())
            {
                fd.Font = _settings.CmdlineFont;
                fd.ShowColor = false;
                fd.ShowEffects = true;
                fd.AllowVerticalFonts = false;
                fd.FontMustExist = true;
                fd.CmdWordColor = _settings.CmdlineSendColor;
                fd.NormalColor = _settings.CmdlineRecvColor;
                fd.HighlightCmdWord = _settings.CmdlineHighlightCmdWord;
                if (fd.ShowDialog(this) == DialogResult.OK)
                {
                    _settings.CmdlineFont = fd.Font;
                    _settings.CmdlineSendColor = fd.CmdWordColor;
                    _settings.CmdlineRecvColor = fd.NormalColor;
                    _settings.CmdlineHighlightCmdWord = fd.HighlightCmdWord;
                    _settings.Save();
                    ApplyAppearance();
                }
            }
        }

        private void btnCmdlineBg_Click(object sender, EventArgs e)
        {
            using (ColorDialog cd = new ColorDialog())
            {
                cd.FullOpen = true;
                cd.Color = _settings.CmdlineBackColor;
                if (cd.ShowDialog(this) == DialogResult.OK)
                {
                    _settings.CmdlineBackColor = cd.Color;
                    _settings.Save();
                    ApplyAppearance();
                }
            }
        }

        /// <summary>
        /// After OK the chosen parameters are saved as strings; an open port is closed and reopened
        /// so they take effect.
        /// </summary>
        private void btnSerialSettings_Click(object sender, EventArgs e)
        {
            using (var form = new SerialSettingsForm(_settings))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
                _settings.PortName = form.SelectedPort;
                _settings.BaudRate = form.SelectedBaud;
                _settings.DataBits = form.SelectedDataBits;
                // Stored as enum names, which OpenPort maps back to StopBits and Parity values.
                _settings.StopBits = form.SelectedStopBits.ToString();
                _settings.Parity = form.SelectedParity.ToString();
                _settings.EncodingName = form.SelectedEncoding;
                _settings.Save();
                _serial.EncodingName = _settings.EncodingName;
                if (_serial.IsOpen) ReopenPort();
            }
        }

        private void btnOpenClose_Click(object sender, EventArgs e)
        {
            if (_serial.IsOpen) ClosePort(); else OpenPort();
        }

        /// <summary>
        /// Opens the port with the saved parameters; reopen is true only when settings change on a
        /// live port.
        /// </summary>
        private void OpenPort(bool reopen = false)
        {
            // No port chosen yet: a hard-coded message in the current language is shown and
            // nothing opens.
            if (string.IsNullOrEmpty(_settings.PortName))
            {
                string m = (Localization.Current == Localization.Lang.Zh) ? "请先在串口设置中选择串口" : "Please select a port in Serial Settings";
                MessageBox.Show(this, m, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            System.IO.Ports.StopBits sb;
            // Unknown or missing stop-bit names fall back to One.
            switch (_settings.StopBits)
            {
                case "OnePointFive": sb = System.IO.Ports.StopBits.OnePointFive; break;
                case "Two": sb = System.IO.Ports.StopBits.Two; break;
                default: sb = System.IO.Ports.StopBits.One; break;
            }
            System.IO.Ports.Parity p;
            // Enum.Parse throws on null, empty or unrecognized names, which then fall back to
            // Parity.None.
            try { p = (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), _settings.Parity); }
            catch { p = System.IO.Ports.Parity.None; }

            if (_serial.Open(_settings.PortName, _settings.BaudRate, _settings.DataBits, sb, p))
            {
                _serial.EncodingName = _settings.EncodingName;
                UpdateOpenCloseButton();
                // Every successful open starts in Armed with the timer restarted, so a stale tick
                // from an earlier open cannot act on this one.
                _resyncPhase = ResyncPhase.Armed;
                _resyncAutoTaskmgr = !reopen;
                _resyncTimer.Stop();
                _resyncTimer.Interval = ResyncTimeoutMs;
                _resyncTimer.Start();
                UpdateStatus(Localization.Get("PortOpened") + ": " + _settings.PortName + " "
                    + _settings.BaudRate + " " + _settings.DataBits + "-" + _settings.StopBits + "-" + _settings.Parity
                    + " [" + _settings.EncodingName + "]");
                if (reopen)
                {
                    // A reopen with taskmgr still running skips Armed and goes straight to Filter,
                    // so continuation lines are dropped until the next "<>" line; the later timer
                    // tick then finds the phase not Armed and does nothing.
                    if (_taskmgrActive) _resyncPhase = ResyncPhase.Filter;
                    // Reopen never (re)starts taskmgr; it only re-arms a running one.
                    _resyncAutoTaskmgr = false;
                }
            }
            else
            {
                UpdateStatus(Localization.Get("PortOpenFail"));
                MessageBox.Show(this, Localization.Get("PortOpenFail"), Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Closes without the exit handshake, so a running taskmgr stays marked active across the
        /// reopen.
        /// </summary>
        private void ReopenPort()
        {
            _serial.Close();
            OpenPort(reopen: true);
        }

        /// <summary>
        /// If taskmgr is running, sends "exit" and defers the real close to an "ACK:" packet or the
        /// one-second timer; otherwise closes at once.
        /// </summary>
        private void ClosePort()
        {
            _resyncTimer.Stop();
            _resyncPhase = ResyncPhase.Normal;
            // An already closed port still gets its button and status reset.
            if (!_serial.IsOpen) { FinishClosePort(); return; }
            if (_taskmgrActive)
            {
                _taskmgrActive = false;
                _exitPending = true;
                _exitTimer.Stop();
                _exitTimer.Interval = ExitAckTimeoutMs;
                _exitTimer.Start();
                cmdlinePanel.SendAutoCommand("exit");
            }
            else
            {
                FinishClosePort();
            }
        }

        /// <summary>
        /// Clearing _exitPending and stopping the timer makes whichever of the ACK or the timeout
        /// comes second do nothing.
        /// </summary>
        private void FinishClosePort()
        {
            _exitPending = false;
            _exitTimer.Stop();
            _serial.Close();
            UpdateOpenCloseButton();
            UpdateStatus(Localization.Get("StatusBarClosed"));
        }

        private void ExitTimer_Tick(object sender, EventArgs e)
        {
            if (_exitPending) FinishClosePort();
        }

        /// <summary>
        /// Shows or hides the taskmgr pane; showing it on an open port starts taskmgr, hiding it
        /// sends "exit" and clears the pane.
        /// </summary>
        private bool TaskmgrVisible
        {
            get { return !splitMain.Panel1Collapsed; }
            set
            {
                // Setting the current value again sends nothing.
                if (value == TaskmgrVisible) return;
                splitMain.Panel1Collapsed = !value;
                if (value)
                {
                    if (_serial.IsOpen && !_taskmgrActive)
                    {
                        cmdlinePanel.SendAutoCommand("taskmgr");
                        _taskmgrActive = true;
                        UpdateStatus(Localization.Get("TaskmgrOn"));
                    }
                }
                else
                {
                    if (_serial.IsOpen && _taskmgrActive)
                    {
                        cmdlinePanel.SendAutoCommand("exit");
                        _taskmgrActive = false;
                        UpdateStatus(Localization.Get("TaskmgrOff"));
                    }
                    taskmgrPanel.ClearScreen();
                }
            }
        }

        /// <summary>
        /// Routes one received packet by prefix: "&lt;&gt;" to the taskmgr pane with timestamp, two
        /// leading spaces to the taskmgr pane without one, "ACK:" to the command-line pane,
        /// anything else to the printf window.
        /// </summary>
        private void OnPacketReceived(string packet, DateTime packetTime)
        {
            // Empty packets bypass resync and the exit handshake and become a blank line in the
            // printf window.
            if (string.IsNullOrEmpty(packet))
            {
                RoutePrintf(packet, packetTime);
                return;
            }

            bool isTaskmgr = packet.StartsWith("<>", StringComparison.Ordinal);
            bool isTaskmgrCont = packet.StartsWith("  ", StringComparison.Ordinal);
            // Case-insensitive, so "ack:ok" also counts; Substring(4) then strips the
            // four-character prefix and leaves "ok".
            bool isCmdlineAck = packet.StartsWith("ACK:", StringComparison.OrdinalIgnoreCase);

            // During a pending close, the first ACK ends the handshake and closes the port before
            // any other routing.
            if (_exitPending && isCmdlineAck)
            {
                cmdlinePanel.DisplayPacket(packet.Substring(4));
                FinishClosePort();
                return;
            }

            switch (_resyncPhase)
            {
                // The first packet after an open is dropped, since it may be partial, and its
                // arrival ends the wait that ResyncTimer_Tick would otherwise end.
                case ResyncPhase.Armed:
                    _resyncTimer.Stop();
                    _resyncPhase = ResyncPhase.Filter;
                    if (_resyncAutoTaskmgr)
                    {
                        SendTaskmgrCommand();
                        _resyncAutoTaskmgr = false;
                    }
                    return;

                // A "<>" line ends filtering and is shown; continuation lines are dropped; any
                // other packet passes through to normal routing.
                case ResyncPhase.Filter:
                    if (isTaskmgr)
                        _resyncPhase = ResyncPhase.Normal;
                    else if (isTaskmgrCont)
                        return;
                    break;

                case ResyncPhase.Normal:
                    break;
            }

            if (isTaskmgr)
            {
                // forced timestamp display, using packet arrival time
                taskmgrPanel.DisplayPacket(packet, showTimestamp: true, packetTime: packetTime);
                return;
            }
            if (isTaskmgrCont)
            {
                taskmgrPanel.DisplayPacket(packet, showTimestamp: false, packetTime: DateTime.MinValue);
                return;
            }
            if (isCmdlineAck)
            {
                cmdlinePanel.DisplayPacket(packet.Substring(4));
                return;
            }

            // The printf window is only created here, not shown; lines are appended even while it
            // is hidden.
            RoutePrintf(packet, packetTime);
        }

        private void RoutePrintf(string packet, DateTime packetArrivalTime)
        {
            if (_printfForm == null || _printfForm.IsDisposed)
            {
                _printfForm = new PrintfForm(_settings);
                HookPrintfFormEvents();
            }
            if (string.IsNullOrEmpty(packet))
            {
                _printfForm.AppendNewLine();
                return;
            }
            _printfForm.AppendLine(packet, packetArrivalTime);
        }

        /// <summary>
        /// Text typed in the command-line pane is sent only while the port is open.
        /// </summary>
        private void OnCmdlineSend(string text)
        {
            if (_serial.IsOpen) _serial.Send(text);
        }

        private void SendTaskmgrCommand()
        {
            cmdlinePanel.SendAutoCommand("taskmgr");
            _taskmgrActive = true;
        }

        /// <summary>
        /// No packet arrived within ResyncTimeoutMs of opening: the line is treated as quiet,
        /// taskmgr is started if this was a fresh open, and routing goes straight to Normal.
        /// </summary>
        private void ResyncTimer_Tick(object sender, EventArgs e)
        {
            _resyncTimer.Stop();
            if (_resyncPhase != ResyncPhase.Armed) return;
            if (_resyncAutoTaskmgr) SendTaskmgrCommand();
            _resyncPhase = ResyncPhase.Normal;
        }

        /// <summary>
        /// Each new last-sent line is saved immediately, so it is restored on next start.
        /// </summary>
        private void OnLastSentChanged(string s)
        {
            _settings.LastSent = s;
            _settings.Save();
        }

        /// <summary>
        /// On closing, a running taskmgr gets "exit" sent directly on the port with no wait for an
        /// ACK; any error here is swallowed so the window still closes.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            try
            {
                _resyncTimer.Stop();
                _exitTimer.Stop();
                if (_taskmgrActive && _serial.IsOpen)
                {
                    _taskmgrActive = false;
                    _serial.Send("exit");
                }
                _serial.Dispose();
            }
            catch { }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Positions that depend on real control sizes are set after load; e.g. a 25-pixel menu
        /// strip and 24-pixel button give Top (25-24)/2 = 0.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            btnPrintf.Top = (menuStrip.Height - btnPrintf.Height) / 2;
            LayoutStatusLabel();
            pnlBottom.SizeChanged += (s, ev) => LayoutStatusLabel();
        }

        /// <summary>
        /// Right-aligns the collapse button 12 pixels from the panel edge and stretches the status
        /// label from x=216 up to 8 pixels before it. Example: panel width 560 gives right 548,
        /// button left 508, label width 548-40-8-216 = 284.
        /// </summary>
        private void LayoutStatusLabel()
        {
            int btnW = 40;
            int gap = 8;
            int right = pnlBottom.Width - 12;
            btnCmdlineCollapse.Left = right - btnW;
            btnCmdlineCollapse.Top = 14;

            int left = 216;
            int avail = (right - btnW - gap) - left;
            // A very narrow panel would give a negative width, so it is clamped to zero.
            if (avail < 0) avail = 0;
            lblStatus.Left = left;
            lblStatus.Top = 14;
            lblStatus.Width = avail;
            lblStatus.Height = 28;
        }
    }
}
