using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace GaltaTix.Tests
{
    /// <summary>
    /// The program against the device stand-in, received through the Mono receive stand-in, as
    /// the start command runs them.
    /// </summary>
    public class DeviceTests : UiTest
    {
        /// <summary>
        /// This path is saved as the port name below, so opening the port reaches the device.
        /// </summary>
        private readonly DeviceStandIn _device = new DeviceStandIn("/tmp/galtatix-test-device");
        private readonly MainForm _main;
        private readonly Control _cmdlineBox;

        public DeviceTests()
        {
            // English is set so that the status and button texts asserted below match.
            SaveSettings(s => { s.PortName = _device.Path; s.Language = "en"; });
            _main = ShowMainForm();
            DeviceStandIn.Watch(Get(() => Field<SerialPortManager>(_main, "_serial")));
            _cmdlineBox = Get(() => Field<Control>(Field<CmdlinePanel>(_main, "cmdlinePanel"), "_box"));
        }

        public override void Dispose()
        {
            base.Dispose();
            _device.Dispose();
        }

        /// <summary>
        /// Line breaks are reduced to "\n" so that the expected transcripts can be written with
        /// "\n" alone.
        /// </summary>
        private string Cmdline() => Get(() => _cmdlineBox.Text.Replace("\r\n", "\n"));
        private string Taskmgr() => Get(() => Field<Control>(_main, "taskmgrPanel").Controls[0].Text);

        private void OpenAndWaitForTable()
        {
            Click(_main, "btnOpenClose");
            Assert.Equal("Close Port", Text(_main, "btnOpenClose"));
            // The status line gives the port, the baud rate, the data bits, the stop bits and the
            // parity, with the encoding in brackets.
            Assert.StartsWith("Port opened: /tmp/galtatix-test-device 115200 8-One-None [GB2312]", Text(_main, "lblStatus"));
            // Opening the port sends "taskmgr" without anyone typing it, and the table only
            // appears after the reply.
            WaitFor(() => Cmdline().Contains(">>> taskmgr\n<<< taskmgr on, every 1000 ms\n>>> "), "taskmgr sent on open, and its reply");
            WaitFor(() => Taskmgr().Contains("  2   led_blink   3    ready"), "a task table");
        }

        /// <summary>
        /// The keys are appended at the end, then the key is handed straight to the panel's
        /// handler; Return sends the current line.
        /// </summary>
        private void Type(string keys, Keys key)
        {
            var box = (RichTextBox)_cmdlineBox;
            Run(() => box.AppendText(keys));
            Call(Field<CmdlinePanel>(_main, "cmdlinePanel"), "Box_KeyDown", box, new KeyEventArgs(key));
        }

        /// <summary>A character key at the caret; the box takes it in where the panel lets it through.</summary>
        private bool Press(char key)
        {
            var box = (RichTextBox)_cmdlineBox;
            var e = new KeyPressEventArgs(key);
            Call(Field<CmdlinePanel>(_main, "cmdlinePanel"), "Box_KeyPress", box, e);
            if (!e.Handled) Run(() => box.SelectedText = key.ToString());
            return e.Handled;
        }

        [Fact]
        public void OpenStartsTaskmgrAndEveryKindOfLineReachesItsWindow()
        {
            OpenAndWaitForTable();
            Assert.Matches(@"^\[\d\d:\d\d:\d\d\.\d\d\d\] <> ID", Taskmgr());

            // The printf window is created when the first printf line arrives, but it stays hidden
            // until it is opened.
            WaitFor(() => Field<Form>(_main, "_printfForm") != null && Regex.IsMatch(
                Field<TextBox>(Field<Form>(_main, "_printfForm"), "_box").Text, @"\] 计数 count=\d+\r?\n\r?\n"),
                "printf lines and a blank line");
            Assert.False(Get(() => Field<Form>(_main, "_printfForm").Visible));
        }

        [Fact]
        public void TypedCommandsAndTheSpeedMenuReachTheDevice()
        {
            OpenAndWaitForTable();
            Type("suspend 2", Keys.Return);
            WaitFor(() => Cmdline().EndsWith(">>> suspend 2\n<<< suspend 2 ok\n>>> "), "the reply to suspend");
            WaitFor(() => Taskmgr().Contains("  2   led_blink   3    suspended"), "the table to change");
            Assert.Equal("suspend 2", Settings.Load().LastSent);

            Type("resume 9", Keys.Return);
            WaitFor(() => Cmdline().EndsWith(">>> resume 9\n<<< error: no task 9\n>>> "), "the error reply");
            // F3 recalls the last command sent, and Ctrl+Z clears the typed text back to the
            // prompt.
            Type("", Keys.F3);
            Assert.EndsWith(">>> resume 9", Cmdline());
            Type("", Keys.Control | Keys.Z);
            Assert.EndsWith(">>> ", Cmdline());
            Assert.True(Press('\b'), "Backspace at the prompt is dropped");
            // The caret is placed inside old output. The 'q' is not handled, yet it lands after
            // the prompt, so the earlier text must stay as it was.
            Run(() => ((RichTextBox)_cmdlineBox).Select(1, 0));
            Assert.False(Press('q'));
            Assert.StartsWith(">>> taskmgr\n", Cmdline());
            Assert.EndsWith(">>> q", Cmdline());
            Type("", Keys.Control | Keys.Z);

            // The speed menu sends "taskmgr /s=100" and checks its item.
            Click(_main, "miSpeed100");
            WaitFor(() => Cmdline().EndsWith(">>> taskmgr /s=100\n<<< taskmgr on, every 100 ms\n>>> "), "the speed reply");
            Assert.True(Get(() => Field<ToolStripMenuItem>(_main, "miSpeed100").Checked));
        }

        [Fact]
        public void CloseSendsExitAndClosesOnItsAck()
        {
            OpenAndWaitForTable();
            Click(_main, "btnOpenClose");
            WaitFor(() => Text(_main, "lblStatus") == "Port closed", "the port to close");
            // Closing sends "exit", and the port is only reported closed after the device's reply.
            Assert.EndsWith(">>> exit\n<<< taskmgr off\n>>> ", Cmdline());
            Assert.Equal("Open Port", Text(_main, "btnOpenClose"));
        }

        [Fact]
        public void NoPortAndAPortThatCannotOpenAreReported()
        {
            // An empty name and a path that does not exist each raise a message box and leave the
            // button unchanged.
            foreach (string port in new[] { "", "/tmp/galtatix-no-such-port" })
            {
                Run(() => Field<Settings>(_main, "_settings").PortName = port);
                // Post is used because the message box blocks the click until CloseMessageBox
                // dismisses it.
                Post(() => Field<Button>(_main, "btnOpenClose").PerformClick());
                CloseMessageBox();
                Assert.Equal("Open Port", Text(_main, "btnOpenClose"));
            }
            Assert.Equal("Failed to open port", Text(_main, "lblStatus"));
        }
    }
}
