/*
 * Drives the main window on the shared UI thread from UiTest, reaching its private controls and
 * menu items by field name. The tests check four things: the language switch, the top-most toggle,
 * collapsing the command-line pane and the help message boxes. Each test starts with no settings
 * file, so any saved value comes from SaveSettings, which runs before ShowMainForm builds the
 * window.
 */
using System.Windows.Forms;
using Xunit;

namespace GaltaTix.Tests
{
    public class MainFormTests : UiTest
    {
        [Fact]
        public void StartsInTheSavedLanguageAndASwitchReachesEveryWindowAndIsSaved()
        {
            // The language is saved before the window is built, so the window must start in it
            // rather than in the default. The title is expected to be the same in both languages.
            SaveSettings(s => s.Language = "en");
            MainForm main = ShowMainForm();
            Assert.Equal("GaltaTix v1.0.0", Get(() => main.Text));
            Assert.Equal("Open Port", Text(main, "btnOpenClose"));
            Assert.Equal("Taskmgr", Text(main, "lblTaskmgrTitle"));

            // The printf window is opened before the switch, so the test shows that the switch
            // relabels a window that already exists.
            Click(main, "btnPrintf");
            var printf = Get(() => Field<Form>(main, "_printfForm"));
            Assert.True(Get(() => printf.Visible));
            Assert.Equal("Timestamp", Text(printf, "_btnTsSettings"));

            // One menu click must both relabel every open window and write the choice, which the
            // last assertion reads back from the file.
            Click(main, "miLangZh");
            Assert.Equal("GaltaTix v1.0.0", Get(() => main.Text));
            Assert.Equal("打开串口", Text(main, "btnOpenClose"));
            Assert.Equal("任务管理器", Text(main, "lblTaskmgrTitle"));
            Assert.Equal("时间戳设置", Text(printf, "_btnTsSettings"));
            // The leading space is part of the expected check box text.
            Assert.Equal(" 显示时间戳", Text(printf, "_chkTimestamp"));
            Assert.Equal("zh", Settings.Load().Language);
        }

        [Fact]
        public void TopMostAppliesToTheMainAndThePrintfWindow()
        {
            MainForm main = ShowMainForm();
            // The printf window must exist before the toggle so that its TopMost can be checked
            // alongside the main window's. A second click must clear both.
            Click(main, "btnPrintf");
            var printf = Get(() => Field<Form>(main, "_printfForm"));

            Click(main, "miTopMost");
            Assert.True(Get(() => main.TopMost && printf.TopMost));
            Click(main, "miTopMost");
            Assert.False(Get(() => main.TopMost || printf.TopMost));
        }

        [Fact]
        public void CommandLineCollapsesAndExpandsToItsFormerHeight()
        {
            MainForm main = ShowMainForm();
            var split = Get(() => Field<SplitContainer>(main, "splitMain"));
            // The distance is read before collapsing so that expanding can be shown to restore
            // this same height.
            int distance = Get(() => split.SplitterDistance);

            Click(main, "btnCmdlineCollapse");
            Assert.True(Get(() => split.Panel2Collapsed));
            // The button's glyph flips with the pane's state.
            Assert.Equal("▴", Text(main, "btnCmdlineCollapse"));
            Click(main, "btnCmdlineCollapse");
            Assert.False(Get(() => split.Panel2Collapsed));
            Assert.Equal(distance, Get(() => split.SplitterDistance));
            Assert.Equal("▾", Text(main, "btnCmdlineCollapse"));
        }

        [Fact]
        public void HelpShowsUsageAndNotes()
        {
            SaveSettings(s => s.Language = "en");
            MainForm main = ShowMainForm();
            // Post, not Run: the menu click blocks in a modal message box, so it is queued and
            // CloseMessageBox finds the box, closes it and returns its caption.
            Post(() => Field<ToolStripMenuItem>(main, "miHelpUsage").PerformClick());
            Assert.Equal("GaltaTix - Usage", CloseMessageBox());
            Post(() => Field<ToolStripMenuItem>(main, "miHelpNotes").PerformClick());
            Assert.Equal("GaltaTix - Notes", CloseMessageBox());
        }
    }
}
