/*
 * Checks how received lines reach the printf window, feeding them through the main window's
 * private OnPacketReceived with a fixed packet time and reading the window's text box back line by
 * line. Covered are the prefix, format and suffix taken from saved settings, turning the timestamp
 * off, and the timestamp dialog, which refuses bad formats, saves a good one and can be restored.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace GaltaTix.Tests
{
    public class PrintfFormTests : UiTest
    {
        /// <summary>
        /// Fixed so the expected prefixes are exact: its minutes, seconds and milliseconds are 04,
        /// 05 and 678.
        /// </summary>
        private static readonly DateTime PacketTime = new DateTime(2026, 1, 2, 3, 4, 5, 678);

        /// <summary>
        /// The box's Lines, so each packet is one entry, and the final empty entry follows the last
        /// line break.
        /// </summary>
        private static string[] Lines(Form printf) => Get(() => Field<TextBox>(printf, "_box").Lines);

        [Fact]
        public void PrintfLinesCarryTheSavedTimestampUntilItIsTurnedOff()
        {
            // With mm:ss.f the packet time gives 04:05.6, as 678 ms shows only its tenths, and the
            // saved prefix and suffix wrap it: "<04:05.6> hello".
            SaveSettings(s => { s.TimestampPrefix = "<"; s.TimestampFormat = "mm:ss.f"; s.TimestampSuffix = "> "; });
            MainForm main = ShowMainForm();

            Call(main, "OnPacketReceived", "hello", PacketTime);
            Call(main, "OnPacketReceived", "", DateTime.Now);
            var printf = Get(() => Field<Form>(main, "_printfForm"));
            // Packets arrive before the printf window is ever opened, and the field already exists
            // to collect them without showing the window. The empty packet is expected as a bare
            // empty line.
            Assert.False(Get(() => printf.Visible));

            // Unchecking stops the prefix only for later lines, since "hello" keeps its prefix,
            // and it also saves the flag.
            Run(() => Field<CheckBox>(printf, "_chkTimestamp").Checked = false);
            Call(main, "OnPacketReceived", "world", PacketTime);
            Assert.Equal(new[] { "<04:05.6> hello", "", "world", "" }, Lines(printf));
            Assert.False(Settings.Load().PrintfShowTimestamp);
        }

        [Fact]
        public void TimestampDialogRefusesEmptyAndInvalidFormatsAndItsResultIsUsed()
        {
            MainForm main = ShowMainForm();
            Click(main, "btnPrintf");
            var printf = Get(() => Field<Form>(main, "_printfForm"));
            // Posted because the click opens a modal dialog; the handle lets Finish wait for what
            // the handler does after the dialog closes.
            IAsyncResult click = Post(() => Field<Button>(printf, "_btnTsSettings").PerformClick());
            Form dialog = Modal("TimestampSettingsForm");
            var format = Get(() => Field<ComboBox>(dialog, "_cboFormat"));
            // With no settings file, this is the format the dialog starts with.
            Assert.Equal("HH:mm:ss.fff", Get(() => format.Text));

            // Each bad format makes OK raise a message box. The dialog must stay open with no
            // result, so a refused format never reaches settings.
            foreach (string bad in new[] { "", "%" })
            {
                Run(() => format.Text = bad);
                Post(() => ((Button)dialog.AcceptButton).PerformClick());
                CloseMessageBox();
                Assert.True(Get(() => dialog.Visible));
                Assert.Null(Get(() => ((TimestampSettingsForm)dialog).ResultFormat));
            }

            Run(() => { format.Text = "ss"; Field<TextBox>(dialog, "_txtPrefix").Text = "("; });
            Run(() => ((Button)dialog.AcceptButton).PerformClick());
            Finish(click);
            Call(main, "OnPacketReceived", "hello", PacketTime);
            // Format "ss" gives 05, and prefix "(" joins the unchanged suffix "] ", giving "(05]
            // hello". The format is also saved.
            Assert.Equal("(05] hello", Lines(printf)[0]);
            Assert.Equal("ss", Settings.Load().TimestampFormat);

            // Restore brings back the starting prefix, format and suffix: HH:mm:ss.fff inside
            // brackets gives [03:04:05.678].
            Run(() => Field<ToolStripMenuItem>(printf, "_miTsRestore").PerformClick());
            Call(main, "OnPacketReceived", "again", PacketTime);
            Assert.Equal("[03:04:05.678] again", Lines(printf)[1]);
        }
    }
}
