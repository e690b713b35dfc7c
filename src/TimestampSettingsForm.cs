/*
 * Modal dialog that edits a timestamp format, prefix and suffix, shows a live sample line built
 * from them, and returns the three values only when the format passes validation. Each text change
 * calls UpdatePreview, which checks the format with IsValidFormat and either renders BuildLine for
 * the current time or shows the error message. OK and Enter run ValidateAndClose, which copies the
 * fields into the Result properties and lets the dialog close with OK. Cancel and Escape close the
 * dialog without setting them.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace GaltaTix
{
    internal sealed class TimestampSettingsForm : Form
    {
        private ComboBox _cboFormat;
        private TextBox _txtPrefix;
        private TextBox _txtSuffix;
        private Label _lblPreview;
        private Label _lblError;

        private readonly string _initFormat;
        private readonly string _initPrefix;
        private readonly string _initSuffix;

        public string ResultFormat { get; private set; }
        public string ResultPrefix { get; private set; }
        public string ResultSuffix { get; private set; }

        public TimestampSettingsForm(string format, string prefix, string suffix)
        {
            // Null inputs become empty strings; an empty format shows the empty-format error right
            // away through the initial preview.
            _initFormat = format ?? "";
            _initPrefix = prefix ?? "";
            _initSuffix = suffix ?? "";

            this.Font = new Font("Segoe UI", 9f);
            this.Text = Localization.Get("TsDialogTitle");
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(426, 190);

            int labelX = 12;
            int fieldX = 120;
            int fieldW = 286;

            var lblFormat = new Label { Text = Localization.Get("TsFormat"), Location = new Point(labelX, 18), AutoSize = true };
            _cboFormat = new ComboBox { Location = new Point(fieldX, 14), Size = new Size(fieldW, 23),
                DropDownStyle = ComboBoxStyle.DropDown, Text = _initFormat };
            // DropDown style lets the user type any custom pattern, so these two items are only
            // presets.
            _cboFormat.Items.Add("HH:mm:ss.fff");
            _cboFormat.Items.Add("yyyy-MM-dd HH:mm:ss.fff");
            _cboFormat.TextChanged += (s, e) => UpdatePreview();

            var lblPrefix = new Label { Text = Localization.Get("TsPrefix"), Location = new Point(labelX, 48), AutoSize = true };
            _txtPrefix = new TextBox { Location = new Point(fieldX, 44), Size = new Size(fieldW, 23), Text = _initPrefix };
            _txtPrefix.TextChanged += (s, e) => UpdatePreview();

            var lblSuffix = new Label { Text = Localization.Get("TsSuffix"), Location = new Point(labelX, 78), AutoSize = true };
            _txtSuffix = new TextBox { Location = new Point(fieldX, 74), Size = new Size(fieldW, 23), Text = _initSuffix };
            _txtSuffix.TextChanged += (s, e) => UpdatePreview();

            // 预览
            var lblPrev = new Label { Text = Localization.Get("TsPreview"), Location = new Point(labelX, 112), AutoSize = true };
            _lblPreview = new Label
            {
                Location = new Point(fieldX, 110),
                Size = new Size(fieldW, 23),
                Font = new Font("Consolas", 9f),
                BackColor = SystemColors.ControlLight,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(1, 0, 0, 0),
            };
            // Shows the validation message below the preview; UpdatePreview clears it whenever the
            // format becomes valid again.
            _lblError = new Label
            {
                Location = new Point(labelX, 138),
                Size = new Size(396, 16),
                ForeColor = Color.Firebrick,
                AutoSize = true,
            };

            var btnOk = new Button { Text = Localization.Get("OK"), Location = new Point(240, 155), Size = new Size(80, 26) };
            // DialogResult is set only after validation succeeds, so an invalid format keeps the
            // dialog open after the warning box.
            btnOk.Click += (s, e) => { if (ValidateAndClose()) DialogResult = DialogResult.OK; };
            var btnCancel = new Button { Text = Localization.Get("Cancel"), Location = new Point(326, 155), Size = new Size(80, 26) };
            btnCancel.Click += (s, e) => DialogResult = DialogResult.Cancel;
            // Enter raises btnOk's Click and so goes through the same validation; Escape maps to
            // Cancel.
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;

            // 加入控件
            this.Controls.Add(lblFormat);
            this.Controls.Add(_cboFormat);
            this.Controls.Add(lblPrefix);
            this.Controls.Add(_txtPrefix);
            this.Controls.Add(lblSuffix);
            this.Controls.Add(_txtSuffix);
            this.Controls.Add(lblPrev);
            this.Controls.Add(_lblPreview);
            this.Controls.Add(_lblError);
            this.Controls.Add(btnOk);
            this.Controls.Add(btnCancel);

            // 初始预览
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            string fmt = _cboFormat.Text;
            if (IsValidFormat(fmt, out string err))
            {
                // Example: prefix "[", format "HH:mm:ss.fff" and suffix "] " at 12:34:56.789
                // preview as "[12:34:56.789] " followed by the localized sample text.
                string preview = BuildLine(DateTime.Now, Localization.Get("TsSampleData"));
                _lblPreview.Text = preview;
                _lblError.Text = "";
            }
            else
            {
                _lblPreview.Text = "";
                _lblError.Text = err;
            }
        }

        /// <summary>
        /// A format is valid when it is non-empty and formatting the current time with it under the
        /// invariant culture throws no FormatException; the error text comes from Localization.
        /// </summary>
        private static bool IsValidFormat(string fmt, out string validationError)
        {
            validationError = null;
            if (string.IsNullOrEmpty(fmt))
            {
                validationError = Localization.Get("TsErrEmpty");
                return false;
            }
            try
            {
                // The formatted string is discarded; only whether formatting throws matters.
                _ = DateTime.Now.ToString(fmt, CultureInfo.InvariantCulture);
                return true;
            }
            catch (FormatException)
            {
                validationError = Localization.Get("TsErrInvalid");
                return false;
            }
        }

        private string BuildLine(DateTime t, string data)
        {
            // Fixed order is prefix, time, suffix, then data; the invariant culture keeps month
            // names and separators independent of the user's locale.
            return _txtPrefix.Text + t.ToString(_cboFormat.Text, CultureInfo.InvariantCulture) + _txtSuffix.Text + data;
        }

        private bool ValidateAndClose()
        {
            if (!IsValidFormat(_cboFormat.Text, out string err))
            {
                MessageBox.Show(this, err, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // The Result properties stay null unless this point is reached, so callers should read
            // them only after DialogResult.OK.
            ResultFormat = _cboFormat.Text;
            ResultPrefix = _txtPrefix.Text;
            ResultSuffix = _txtSuffix.Text;
            return true;
        }
    }
}
