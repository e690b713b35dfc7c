/*
 * Round-trips settings through the file. A string, a number, a bool, a colour with alpha and a
 * font written by Save must come back from Load. A missing file, or a file of bad lines, must
 * leave defaults in place while the valid lines among them still load.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace GaltaTix.Tests
{
    public class SettingsTests : UiTest
    {
        [Fact]
        public void EveryKindOfValueSurvivesARestart()
        {
            // Name, size and both style flags are checked after loading, so the whole font must
            // survive its text form.
            var font = new Font(FontFamily.GenericMonospace, 13f, FontStyle.Bold | FontStyle.Italic);
            SaveSettings(s =>
            {
                // The value contains "=", so loading must keep everything after the key's
                // separator.
                s.TimestampSuffix = "] =";
                s.BaudRate = 9600;
                s.CmdlineHighlightCmdWord = false;
                // Alpha 128 makes the ToArgb comparison cover the alpha channel too.
                s.PrintfBackColor = Color.FromArgb(128, 10, 20, 30);
                s.TaskmgrFont = font;
            });

            Settings loaded = Settings.Load();
            Assert.Equal("] =", loaded.TimestampSuffix);
            Assert.Equal(9600, loaded.BaudRate);
            Assert.False(loaded.CmdlineHighlightCmdWord);
            Assert.Equal(Color.FromArgb(128, 10, 20, 30).ToArgb(), loaded.PrintfBackColor.ToArgb());
            Assert.Equal(font.Name, loaded.TaskmgrFont.Name);
            Assert.Equal(13f, loaded.TaskmgrFont.Size);
            Assert.Equal(FontStyle.Bold | FontStyle.Italic, loaded.TaskmgrFont.Style);
            // Language was never set, so "zh" is the default that is saved and read back.
            Assert.Equal("zh", loaded.Language);
        }

        [Fact]
        public void MissingOrDamagedFileKeepsTheDefaults()
        {
            // The file was deleted before this test, so Load yields the default 115200.
            Assert.Equal(115200, Settings.Load().BaudRate);

            Directory.CreateDirectory(Path.GetDirectoryName(Settings.FilePath));
            // The lines are bad in different ways: an unparsable number, colour, bool and font, a
            // line with no separator, an empty key, an unknown key and a line of odd characters.
            // The final line is valid and must still apply.
            File.WriteAllText(Settings.FilePath, string.Join("\n",
                "BaudRate=fast", "TaskmgrBackColor=not a colour", "TaskmgrShowTimestamp=maybe",
                "CmdlineFont=Consolas, big", "no separator", "=1", "Unknown=1", "\0\u0001\u00ff", "DataBits=7"));
            Settings loaded = Settings.Load();
            var defaults = new Settings();
            Assert.Equal(115200, loaded.BaudRate);
            Assert.Equal(defaults.TaskmgrBackColor, loaded.TaskmgrBackColor);
            // "maybe" cannot parse, so the flag keeps its default, true.
            Assert.True(loaded.TaskmgrShowTimestamp);
            Assert.Equal(defaults.CmdlineFont.Size, loaded.CmdlineFont.Size);
            Assert.Equal(7, loaded.DataBits);
        }
    }
}
