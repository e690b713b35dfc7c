using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace GaltaTix
{
    /// <summary>
    /// Window for the device's printf output. Every change made here is kept in Settings and saved
    /// at once, like MainForm's own handlers do.
    /// </summary>
    internal sealed class PrintfForm : Form
    {
        /// <summary>
        /// The same Settings instance the caller holds; every handler here writes into it and saves
        /// the whole object.
        /// </summary>
        private readonly Settings _settings;
        private readonly TextBox _box;
        private readonly CheckBox _chkTimestamp;
        private readonly Button _btnTsSettings;
        private readonly Button _btnClear;
        private readonly Button _btnFont;
        private readonly Button _btnBg;
        /// <summary>
        /// Created with the fields so that HeaderButton can attach them in the constructor; their
        /// texts are only set later by ApplyTexts.
        /// </summary>
        private readonly ToolStripMenuItem _miTsRestore = new ToolStripMenuItem();
        private readonly ToolStripMenuItem _miRestoreFont = new ToolStripMenuItem();
        private readonly ToolStripMenuItem _miRestoreBg = new ToolStripMenuItem();

        public PrintfForm(Settings settings)
        {
            _settings = settings;

            this.Text = "printf";
            // With Manual the window opens at whatever Location is set before it is shown, rather
            // than at a position Windows picks.
            this.StartPosition = FormStartPosition.Manual;
            this.ClientSize = new Size(560, 685);
            // The minimum keeps the full header width and some of the text area visible.
            this.MinimumSize = new Size(560, 360);

            _box = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                BorderStyle = BorderStyle.None,
                Dock = DockStyle.Fill,
            };

            // The check box is set before its handler is hooked, so opening the window saves
            // nothing.
            _chkTimestamp = new CheckBox
            {
                Font = new Font("Segoe UI", 8F, FontStyle.Regular),
                AutoSize = false,
                Size = new Size(126, 20),
                Margin = new Padding(4, 7, 4, 6),
                CheckAlign = ContentAlignment.MiddleLeft,
                TextAlign = ContentAlignment.MiddleLeft,
                FlatStyle = FlatStyle.System,
                Checked = _settings.PrintfShowTimestamp,
            };
            // Each toggle saves at once; it changes only lines appended later, not lines already
            // in the box.
            _chkTimestamp.CheckedChanged += (s, e) =>
            {
                _settings.PrintfShowTimestamp = _chkTimestamp.Checked;
                _settings.Save();
            };

            // Passing null for both the item and its handler gives the Clear button no right-click
            // menu.
            _btnTsSettings = HeaderButton(80, btnTsSettings_Click, _miTsRestore, miTsRestore_Click);
            _btnClear = HeaderButton(64, (s, e) => _box.Clear(), null, null);
            _btnFont = HeaderButton(56, btnFont_Click, _miRestoreFont, miRestoreFont_Click);
            _btnBg = HeaderButton(56, btnBg_Click, _miRestoreBg, miRestoreBg_Click);

            // 标题栏，与主窗口任务管理器的标题栏同样排布
            var flow = new FlowLayoutPanel
            {
                Dock = DockStyle.Right,
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false,
                AutoSize = true,
            };
            // With RightToLeft the first control added sits at the right edge, so the row reads
            // check box, timestamp, clear, font, background from left to right.
            flow.Controls.Add(_btnBg);
            flow.Controls.Add(_btnFont);
            flow.Controls.Add(_btnClear);
            flow.Controls.Add(_btnTsSettings);
            flow.Controls.Add(_chkTimestamp);

            var lblTitle = new Label
            {
                Text = "printf",
                Dock = DockStyle.Left,
                AutoSize = false,
                Width = 90,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(6, 0, 0, 0),
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
            };

            // Equal minimum and maximum heights keep the header at exactly 32 pixels whatever the
            // font or DPI.
            var header = new Panel
            {
                Dock = DockStyle.Top,
                BackColor = SystemColors.Control,
                Height = 32,
                MinimumSize = new Size(0, 32),
                MaximumSize = new Size(0, 32),
            };
            header.Controls.Add(lblTitle);
            header.Controls.Add(flow);

            // Docking runs from the last control added to the first, so the header takes the top
            // strip and then the box fills what is left; reversing the order would let the header
            // cover the first lines of text.
            this.Controls.Add(_box);
            this.Controls.Add(header);

            // ApplyTexts is public so that a language switch can call it again on a window that is
            // already open.
            ApplyTexts();
            ApplyAppearance();
        }

        /// <summary>
        /// A header button; a right-click on it opens a menu with the one restore item given.
        /// </summary>
        private static Button HeaderButton(int width, EventHandler click, ToolStripMenuItem restoreItem, EventHandler restore)
        {
            var btn = new Button
            {
                Font = new Font("Segoe UI", 8F, FontStyle.Regular),
                Size = new Size(width, 28),
                Margin = new Padding(4, 2, 4, 2),
                Padding = new Padding(0, 2, 0, 0),
                TextAlign = ContentAlignment.MiddleCenter,
            };
            btn.Click += click;
            // Each button with a restore item gets its own ContextMenuStrip, because one item can
            // belong to only one menu.
            if (restoreItem != null)
            {
                restoreItem.Click += restore;
                btn.ContextMenuStrip = new ContextMenuStrip();
                btn.ContextMenuStrip.Items.Add(restoreItem);
            }
            return btn;
        }

        public void ApplyTexts()
        {
            // The leading space keeps the label text clear of the box, and the tests expect it.
            _chkTimestamp.Text = " " + Localization.Get("ShowTimestamp");
            _btnTsSettings.Text = Localization.Get("TsBtnSettings");
            _miTsRestore.Text = Localization.Get("TsRestoreDefault");
            _btnClear.Text = Localization.Get("ClearScreen");
            _btnFont.Text = Localization.Get("Font");
            _btnBg.Text = Localization.Get("Bg");
            _miRestoreFont.Text = Localization.Get("RestoreDefaultFont");
            _miRestoreBg.Text = Localization.Get("RestoreDefaultBg");
        }

        private void ApplyAppearance()
        {
            _box.Font = _settings.PrintfFont;
            _box.ForeColor = _settings.PrintfForeColor;
            _box.BackColor = _settings.PrintfBackColor;
        }

        /// <summary>
        /// With the timestamp on, the line is prefix + time in the format + suffix + text, where
        /// time is the arrival of the line's first byte.
        /// </summary>
        public void AppendLine(string text, DateTime time)
        {
            // Example: prefix "[", format "HH:mm:ss.fff", suffix "] ", time 03:04:05.678 and text
            // "again" give "[03:04:05.678] again". The invariant culture keeps separators such as
            // ':' the same on every system locale.
            string line = _settings.PrintfShowTimestamp
                ? _settings.TimestampPrefix + time.ToString(_settings.TimestampFormat, CultureInfo.InvariantCulture)
                    + _settings.TimestampSuffix + text
                : text;
            _box.AppendText(line + Environment.NewLine);
        }

        /// <summary>
        /// Adds a blank line with no timestamp.
        /// </summary>
        public void AppendNewLine()
        {
            _box.AppendText(Environment.NewLine);
        }

        private void btnTsSettings_Click(object sender, EventArgs e)
        {
            using (var form = new TimestampSettingsForm(_settings.TimestampFormat, _settings.TimestampPrefix, _settings.TimestampSuffix))
            {
                // On Cancel nothing is written or saved.
                if (form.ShowDialog(this) != DialogResult.OK) return;
                _settings.TimestampFormat = form.ResultFormat;
                _settings.TimestampPrefix = form.ResultPrefix;
                _settings.TimestampSuffix = form.ResultSuffix;
                _settings.Save();
            }
        }

        // The restore handlers take their values from a fresh Settings, which holds the defaults.
        private void miTsRestore_Click(object sender, EventArgs e)
        {
            // Appearance is not reapplied here, because lines already shown keep the timestamps
            // they were written with.
            var defaults = new Settings();
            _settings.TimestampFormat = defaults.TimestampFormat;
            _settings.TimestampPrefix = defaults.TimestampPrefix;
            _settings.TimestampSuffix = defaults.TimestampSuffix;
            _settings.Save();
        }

        private void btnFont_Click(object sender, EventArgs e)
        {
            using (var fd = new TaskmgrFontDialogEx())
            {
                fd.Font = _settings.PrintfFont;
                fd.Color = _settings.PrintfForeColor;
                // ShowColor must be on for the dialog to offer the text colour that is read back
                // below.
                fd.ShowColor = true;
                fd.ShowEffects = true;
                fd.AllowVerticalFonts = false;
                fd.FontMustExist = true;
                if (fd.ShowDialog(this) == DialogResult.OK)
                {
                    // The settings are saved before the box is restyled, so the stored values and
                    // the visible ones match.
                    _settings.PrintfFont = fd.Font;
                    _settings.PrintfForeColor = fd.Color;
                    _settings.Save();
                    ApplyAppearance();
                }
            }
        }

        private void btnBg_Click(object sender, EventArgs e)
        {
            using (ColorDialog cd = new ColorDialog())
            {
                // FullOpen opens the dialog with the custom-colour area already shown.
                cd.FullOpen = true;
                cd.Color = _settings.PrintfBackColor;
                if (cd.ShowDialog(this) == DialogResult.OK)
                {
                    _settings.PrintfBackColor = cd.Color;
                    _settings.Save();
                    ApplyAppearance();
                }
            }
        }

        private void miRestoreFont_Click(object sender, EventArgs e)
        {
            var defaults = new Settings();
            _settings.PrintfFont = defaults.PrintfFont;
            _settings.PrintfForeColor = defaults.PrintfForeColor;
            _settings.Save();
            ApplyAppearance();
        }

        private void miRestoreBg_Click(object sender, EventArgs e)
        {
            _settings.PrintfBackColor = new Settings().PrintfBackColor;
            _settings.Save();
            ApplyAppearance();
        }
    }
}
