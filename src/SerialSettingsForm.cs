using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace GaltaTix
{
    /// <summary>
    /// Modal serial-port dialog. It opens with the current settings selected; the Selected
    /// properties are read by the caller after OK, and Cancel leaves the settings untouched.
    /// </summary>
    internal sealed class SerialSettingsForm : Form
    {
        private static readonly object[] BaudRates =
            { 1200, 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200, 128000, 230400, 256000, 460800, 921600 };

        private readonly ComboBox _cboPort;
        private readonly ComboBox _cboBaud;
        private readonly ComboBox _cboDataBits;
        private readonly ComboBox _cboStopBits;
        private readonly ComboBox _cboParity;
        private readonly ComboBox _cboEncoding;

        public string SelectedPort => _cboPort.SelectedItem as string;
        public int SelectedBaud => (int)_cboBaud.SelectedItem;
        public int SelectedDataBits => (int)_cboDataBits.SelectedItem;
        public StopBits SelectedStopBits => (StopBits)_cboStopBits.SelectedItem;
        public Parity SelectedParity => (Parity)_cboParity.SelectedItem;
        public string SelectedEncoding => (string)_cboEncoding.SelectedItem;

        public SerialSettingsForm(Settings settings)
        {
            this.Font = new Font("Segoe UI", 9f);
            this.Text = Localization.Get("SerialSettings");
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(300, 262);

            _cboPort = AddRow("Port", 0);
            _cboBaud = AddRow("BaudRate", 1, BaudRates);
            _cboDataBits = AddRow("DataBits", 2, 5, 6, 7, 8);
            // Only the stop bits a port accepts are offered; StopBits.None is refused by SerialPort.
            _cboStopBits = AddRow("StopBits", 3, StopBits.One, StopBits.OnePointFive, StopBits.Two);
            _cboParity = AddRow("Parity", 4, Parity.None, Parity.Odd, Parity.Even, Parity.Mark, Parity.Space);
            // The two encodings SerialPortManager knows.
            _cboEncoding = AddRow("Encoding", 5, "GB2312", "UTF-8");

            ListPorts(settings.PortName);
            SelectByText(_cboBaud, settings.BaudRate.ToString());
            SelectByText(_cboDataBits, settings.DataBits.ToString());
            SelectByText(_cboStopBits, settings.StopBits);
            SelectByText(_cboParity, settings.Parity);
            SelectByText(_cboEncoding, settings.EncodingName);

            var btnRefresh = new Button { Text = Localization.Get("Refresh"), Location = new Point(12, 222), Size = new Size(80, 26) };
            btnRefresh.Click += (s, e) => ListPorts(SelectedPort);
            var btnOk = new Button { Text = Localization.Get("OK"), Location = new Point(118, 222), Size = new Size(80, 26),
                DialogResult = DialogResult.OK };
            var btnCancel = new Button { Text = Localization.Get("Cancel"), Location = new Point(206, 222), Size = new Size(80, 26),
                DialogResult = DialogResult.Cancel };
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
            this.Controls.Add(btnRefresh);
            this.Controls.Add(btnOk);
            this.Controls.Add(btnCancel);
        }

        private ComboBox AddRow(string key, int row, params object[] items)
        {
            var lbl = new Label { Text = Localization.Get(key), Location = new Point(12, 18 + row * 34), AutoSize = true };
            var cbo = new ComboBox { Location = new Point(120, 14 + row * 34), Size = new Size(166, 23),
                DropDownStyle = ComboBoxStyle.DropDownList };
            cbo.Items.AddRange(items);
            this.Controls.Add(lbl);
            this.Controls.Add(cbo);
            return cbo;
        }

        /// <summary>
        /// Lists the ports the system reports now and keeps the given one selected while it is
        /// still there.
        /// </summary>
        private void ListPorts(string keep)
        {
            _cboPort.Items.Clear();
            _cboPort.Items.AddRange(SerialPort.GetPortNames());
            SelectByText(_cboPort, keep);
        }

        /// <summary>
        /// Selects the item whose text is value; a value that is not listed selects the first
        /// item, which for stop bits and parity is the same fallback MainForm.OpenPort uses.
        /// </summary>
        private static void SelectByText(ComboBox cbo, string value)
        {
            if (cbo.Items.Count == 0) return;
            int index = cbo.FindStringExact(value ?? "");
            cbo.SelectedIndex = index >= 0 ? index : 0;
        }
    }
}
