using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;

namespace GaltaTix
{
    /// <summary>
    /// User settings, kept as "Name=Value" lines in GaltaTix\settings.ini under the user's
    /// application-data folder. Every public property is written and read through its type's
    /// invariant converter; a missing or unreadable file or value keeps the default given here.
    /// </summary>
    public sealed class Settings
    {
        public static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GaltaTix", "settings.ini");

        public string Language { get; set; } = "zh";
        public string PortName { get; set; } = "";
        public int BaudRate { get; set; } = 115200;
        public int DataBits { get; set; } = 8;
        // 停止位与校验位以枚举名保存，由 MainForm.OpenPort 解析
        public string StopBits { get; set; } = "One";
        public string Parity { get; set; } = "None";
        public string EncodingName { get; set; } = "GB2312";
        public string LastSent { get; set; } = "";

        // The appearance defaults are the values of MainForm's Restore* methods.
        public bool TaskmgrShowTimestamp { get; set; } = true;
        public Font TaskmgrFont { get; set; } = new Font("隶书", 12f, FontStyle.Regular, GraphicsUnit.Point);
        public Color TaskmgrForeColor { get; set; } = Color.White;
        public Color TaskmgrBackColor { get; set; } = Color.FromArgb(0, 55, 111);

        public Font CmdlineFont { get; set; } = new Font("Consolas", 11f, FontStyle.Regular, GraphicsUnit.Point);
        public Color CmdlineForeColor { get; set; } = Color.LimeGreen;
        public Color CmdlineSendColor { get; set; } = Color.FromArgb(0, 255, 255);
        public Color CmdlineRecvColor { get; set; } = Color.FromArgb(192, 192, 192);
        public Color CmdlineBackColor { get; set; } = Color.Black;
        public bool CmdlineHighlightCmdWord { get; set; } = true;

        // printf 窗口；时间戳默认值即 TimestampSettingsForm 中的示例。PrintfForm 的恢复默认也取自此处
        public bool PrintfShowTimestamp { get; set; } = true;
        public string TimestampPrefix { get; set; } = "[";
        public string TimestampFormat { get; set; } = "HH:mm:ss.fff";
        public string TimestampSuffix { get; set; } = "] ";
        public Font PrintfFont { get; set; } = new Font("Consolas", 11f, FontStyle.Regular, GraphicsUnit.Point);
        public Color PrintfForeColor { get; set; } = Color.LimeGreen;
        public Color PrintfBackColor { get; set; } = Color.Black;

        private const BindingFlags Stored = BindingFlags.Public | BindingFlags.Instance;

        public static Settings Load()
        {
            var settings = new Settings();
            string[] lines;
            try { lines = File.ReadAllLines(FilePath, Encoding.UTF8); }
            catch { return settings; }

            foreach (string line in lines)
            {
                // Only the first '=' separates, so a value may itself contain '='.
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                PropertyInfo p = typeof(Settings).GetProperty(line.Substring(0, eq), Stored);
                if (p == null) continue;
                try
                {
                    object value = TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString(line.Substring(eq + 1));
                    if (value != null) p.SetValue(settings, value);
                }
                catch { }
            }
            return settings;
        }

        /// <summary>
        /// A failed write is ignored; the values stay in effect for this run.
        /// </summary>
        public void Save()
        {
            var sb = new StringBuilder();
            foreach (PropertyInfo p in typeof(Settings).GetProperties(Stored))
            {
                sb.Append(p.Name).Append('=')
                  .AppendLine(TypeDescriptor.GetConverter(p.PropertyType).ConvertToInvariantString(p.GetValue(this)));
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
            }
            catch { }
        }
    }
}
