/*
 * Checks the task-manager panel inside the main window. A line starting with "<>" begins a new
 * table that replaces the one shown, and the timestamp prefix needs both the per-packet flag and
 * the saved checkbox. The tests also check that the clear button and the restore menus reach the
 * panel's display control, which they read as the panel's first child.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace GaltaTix.Tests
{
    public class TaskmgrPanelTests : UiTest
    {
        /// <summary>
        /// Fixed so the expected prefix is exactly [03:04:05.678].
        /// </summary>
        private static readonly DateTime PacketTime = new DateTime(2026, 1, 2, 3, 4, 5, 678);
        private readonly MainForm _main;
        private readonly TaskmgrPanel _panel;

        public TaskmgrPanelTests()
        {
            _main = ShowMainForm();
            _panel = Get(() => Field<TaskmgrPanel>(_main, "taskmgrPanel"));
        }

        /// <summary>
        /// The panel's first child holds the shown text; the colour and font checks read it too.
        /// </summary>
        private string Shown() => Get(() => _panel.Controls[0].Text);

        [Fact]
        public void ANewTableReplacesTheLastOne()
        {
            // Row lines carry DateTime.MinValue. The second "<>" line must drop "first" and its
            // row, leaving three lines.
            Run(() =>
            {
                _panel.DisplayPacket("<> first", false, PacketTime);
                _panel.DisplayPacket("  1 idle", false, DateTime.MinValue);
                _panel.DisplayPacket("<> second", false, PacketTime);
                _panel.DisplayPacket("  2 led", false, DateTime.MinValue);
                _panel.DisplayPacket("  3 uart", false, DateTime.MinValue);
            });
            // Newlines are normalised to CR LF so the comparison does not depend on
            // Environment.NewLine.
            Assert.Equal("<> second\r\n  2 led\r\n  3 uart", Shown().Replace(Environment.NewLine, "\r\n"));
        }

        [Fact]
        public void TheTimestampShowsThePacketTimeOnlyWhenBothFlagsAreOn()
        {
            // Through OnPacketReceived, with the checkbox on by default, the header gets the
            // packet time. Passing false directly to DisplayPacket shows it bare, so that argument
            // alone removes the prefix.
            Call(_main, "OnPacketReceived", "<> table", PacketTime);
            Assert.Equal("[03:04:05.678] <> table", Shown());
            Run(() => _panel.DisplayPacket("<> table", false, PacketTime));
            Assert.Equal("<> table", Shown());

            // Unchecking the box removes the prefix even via OnPacketReceived, and it saves the
            // flag.
            Run(() => Field<CheckBox>(_main, "chkTaskmgrTimestamp").Checked = false);
            Call(_main, "OnPacketReceived", "<> table", PacketTime);
            Assert.Equal("<> table", Shown());
            Assert.False(Settings.Load().TaskmgrShowTimestamp);
        }

        [Fact]
        public void ClearAndTheRestoreMenusReachThePanel()
        {
            Run(() => _panel.DisplayPacket("<> table", false, PacketTime));
            Click(_main, "btnTaskmgrClear");
            Assert.Equal("", Shown());

            // Both colours are first set to red so the restore is visible. The restored background
            // is the colour expected here, the text turns white and the font size goes back to 12.
            Run(() => { _panel.BackColor = Color.Red; _panel.ContentForeColor = Color.Red; });
            Click(_main, "miRestoreTaskmgrBg");
            Click(_main, "miRestoreTaskmgrFont");
            Assert.Equal(Color.FromArgb(0, 55, 111).ToArgb(), Get(() => _panel.Controls[0].BackColor.ToArgb()));
            Assert.Equal(Color.White.ToArgb(), Get(() => _panel.Controls[0].ForeColor.ToArgb()));
            Assert.Equal(12f, Get(() => _panel.Controls[0].Font.Size));
        }
    }
}
