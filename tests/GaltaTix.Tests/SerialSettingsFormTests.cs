/*
 * Opens the serial settings dialog from the main window with non-default values saved and checks
 * that it shows them. OK must save every choice and hand the encoding to the live serial manager,
 * while Cancel must leave both the settings file and the manager untouched. The constructor posts
 * the button click and waits for the modal, so each test starts with the dialog open and ends by
 * closing it through CloseWith.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GaltaTix.Tests
{
    public class SerialSettingsFormTests : UiTest
    {
        private readonly MainForm _main;
        private readonly Form _dialog;
        /// <summary>
        /// Handle of the posted click that opened the dialog; Finish on it waits until the handler
        /// returns, so saving is done before the assertions.
        /// </summary>
        private readonly IAsyncResult _click;

        public SerialSettingsFormTests()
        {
            // The baud differs from the default 115200 that a missing file gives, so the dialog
            // showing 9600 proves it read the file.
            SaveSettings(s => { s.BaudRate = 9600; s.DataBits = 7; s.StopBits = "Two"; s.Parity = "Even"; s.EncodingName = "UTF-8"; });
            _main = ShowMainForm();
            _click = Post(() => Field<Button>(_main, "btnSerialSettings").PerformClick());
            _dialog = Modal("SerialSettingsForm");
        }

        private ComboBox Combo(string name) => Get(() => Field<ComboBox>(_dialog, name));

        /// <summary>
        /// Selects by value, so the value must match the combo's item type: an int for baud, enum
        /// values for stop bits and parity.
        /// </summary>
        private void Choose(string combo, object item) => Run(() => Combo(combo).SelectedItem = item);

        private void CloseWith(DialogResult result)
        {
            // Presses the dialog's own accept or cancel button, as a user would, then waits for
            // the click that opened it to finish.
            Run(() => ((Button)(result == DialogResult.OK ? _dialog.AcceptButton : _dialog.CancelButton)).PerformClick());
            Finish(_click);
        }

        [Fact]
        public void OpensWithTheSavedValuesAndOkStoresTheChoices()
        {
            var form = (SerialSettingsForm)_dialog;
            Assert.Equal(9600, Get(() => form.SelectedBaud));
            Assert.Equal(7, Get(() => form.SelectedDataBits));
            Assert.Equal(StopBits.Two, Get(() => form.SelectedStopBits));
            Assert.Equal(Parity.Even, Get(() => form.SelectedParity));
            Assert.Equal("UTF-8", Get(() => form.SelectedEncoding));

            using (new DeviceStandIn("/dev/ttyUSB8"))
            {
                Assert.DoesNotContain("/dev/ttyUSB8", Get(() => Combo("_cboPort").Items.Cast<string>().ToList()));
                // The refresh button is found by its label in the default language, as no language
                // is saved here.
                Run(() => _dialog.Controls.OfType<Button>().First(b => b.Text == "刷新").PerformClick());
                Choose("_cboPort", "/dev/ttyUSB8");
            }
            Choose("_cboBaud", 921600);
            Choose("_cboStopBits", StopBits.OnePointFive);
            Choose("_cboParity", Parity.Odd);
            Choose("_cboEncoding", "GB2312");
            CloseWith(DialogResult.OK);

            Settings saved = Settings.Load();
            Assert.Equal("/dev/ttyUSB8", saved.PortName);
            Assert.Equal(921600, saved.BaudRate);
            // Data bits were not touched in the dialog, so the saved 7 passes through. Stop bits
            // and parity are stored as enum names.
            Assert.Equal(7, saved.DataBits);
            Assert.Equal("OnePointFive", saved.StopBits);
            Assert.Equal("Odd", saved.Parity);
            Assert.Equal("GB2312", saved.EncodingName);
            // OK also sets the encoding on the main window's serial manager, not only in the file.
            Assert.Equal("GB2312", Get(() => Field<SerialPortManager>(_main, "_serial").EncodingName));
        }

        [Fact]
        public void CancelChangesNothing()
        {
            // Raw file text is compared, so Cancel must not rewrite the file at all, even with the
            // same values.
            string before = File.ReadAllText(Settings.FilePath);
            Choose("_cboBaud", 921600);
            Choose("_cboEncoding", "GB2312");
            CloseWith(DialogResult.Cancel);
            Assert.Equal(before, File.ReadAllText(Settings.FilePath));
            Assert.Equal("UTF-8", Get(() => Field<SerialPortManager>(_main, "_serial").EncodingName));
        }
    }
}
