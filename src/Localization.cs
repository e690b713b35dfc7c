/*
 * Looks up display text for UI controls from one of two in-memory string tables, keyed by an
 * identifier such as "Port" or "HelpContent". The static field Current selects the table. Get
 * reads Current on every call, so changing it through SetLanguage or by direct assignment only
 * affects later lookups. Text that callers already fetched stays in the old language until they
 * call Get again. A key missing from the selected table comes back unchanged rather than throwing,
 * so a typo shows up on screen as the raw key.
 */
namespace GaltaTix
{
    /// <summary>
    /// Provides multi-language (Chinese/English) strings for UI controls.
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// Get tests only for Zh and treats every other value as English. A third member added here
        /// would silently fall back to the En table unless Get's table choice is extended to match.
        /// </summary>
        public enum Lang
        {
            /// <summary>
            /// Default language, because Current starts at this value.
            /// </summary>
            Zh,
            /// <summary>
            /// Chosen only by SetLanguage receiving exactly "en", or by assigning Current directly.
            /// </summary>
            En
        }

        /// <summary>
        /// Chinese table, keyed by the same identifiers as En, though the entries are listed in a
        /// different order. Order does not matter for lookup, but a key added here should also be
        /// added to En, or English mode will display the raw key. The collection initializer calls
        /// Add for each entry, so a duplicate key would throw while the static fields initialize,
        /// and the class would then fail on first use. In the help texts, doubled backslashes
        /// display a literal backslash-r-backslash-n, while single escapes produce real line
        /// breaks.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> Zh =
            new System.Collections.Generic.Dictionary<string, string>
            {
                { "AppTitle", "GaltaTix" },
                { "SerialSettings", "串口设置" },
                { "Language", "语言" },
                { "Chinese", "中文" },
                { "English", "英文" },
                { "TopMost", "置顶" },
                { "Port", "串口" },
                { "BaudRate", "波特率" },
                { "DataBits", "数据位" },
                { "StopBits", "停止位" },
                { "Parity", "校验位" },
                { "Encoding", "编码" },
                { "Refresh", "刷新" },
                { "Open", "打开串口" },
                { "Close", "关闭串口" },
                { "OK", "确定" },
                { "Cancel", "取消" },
                { "TsBtnSettings", "时间戳设置" },
                { "TsDialogTitle", "时间戳设置" },
                { "TsSampleData", "示例数据" },
                { "TsRestoreDefault", "恢复默认时间戳" },
                { "TsFormat", "时间戳格式：" },
                { "TsPrefix", "前导字符串：" },
                { "TsSuffix", "后缀字符串：" },
                { "TsPreview", "预览：" },
                { "TsErrEmpty", "时间戳格式不能为空" },
                { "TsErrInvalid", "时间戳格式无效：请使用 .NET 自定义日期格式串（如 HH:mm:ss.fff）" },
                { "Apply", "应用" },
                { "TaskmgrTitle", "任务管理器" },
                { "CmdlineTitle", "命令行" },
                { "FontColor", "字体与颜色..." },
                { "ShowTimestamp", "显示时间戳" },
                { "UpdateSpeed", "速度" },
                { "Collapse", "折叠" },
                { "Expand", "展开" },
                { "RestoreDefaultFont", "恢复默认字体" },
                { "RestoreDefaultBg", "恢复默认背景" },
                { "StatusBarReady", "串口已就绪" },
                { "StatusBarOpened", "已打开" },
                { "StatusBarClosed", "串口已关闭" },
                { "PortOpened", "串口已打开" },
                { "PortClosed", "串口已关闭" },
                { "PortOpenFail", "打开串口失败" },
                { "TaskmgrOn", "任务管理器：开" },
                { "TaskmgrOff", "任务管理器：关" },
                { "Send", "发送" },
                { "Background", "背景色" },
                { "ClearScreen", "清屏" },
                { "MenuResume", "恢复任务" },
                { "MenuSuspend", "挂起任务" },
                { "MenuReset", "重置任务" },
                { "MenuDelete", "删除任务" },
                { "MenuClrblk", "清除阻塞" },
                { "MenuSetpri", "设置优先级" },
                { "Font", "字体" },
                { "Bg", "背景" },
                { "Help", "帮助" },
                { "HelpUsage", "使用说明" },
                { "HelpNotes", "注意事项" },
                { "HelpNotesContent", "printf 注意事项：\r\n\r\nGaltaTix 是以 \"\\r\\n\" 做为接收包尾标识的，并以 \"  \"（两个空格）、\"<>\" 做为任务管理器的接收包头标识，\"ACK:\"（忽略大小写）做为命令行的接收包头标识。因此要求用户的 printf，包头不能使用 \"  \"、\"<>\"、\"ACK:\"，并以 \"\\r\\n\" 做为包尾，如此才能实现正常的分屏显示。\r\n\r\n【错误示例】\r\nprintf(\"task_1.\"); // 包尾非 \"\\r\\n\"\r\nprintf(\"    u%\\r\\n\", var); // 包头为 \"  \"\r\nprintf(\"ack:u%\\r\\n\", var); // 包头为 \"ACK:\"\r\nprintf(\"var:u%\\r\\n<>\\r\\n\", var); // 第二包的包头为 \"<>\"\r\n\r\n【正确示例】\r\nprintf(\"task_1\\r\\n\");\r\nprintf(\"var:u%\\r\\n\", var);\r\nprintf(\"var:u%\\r\\n\\r\\n\", var);\r\nprintf(\"task_1\\r\\nvar:u%\\r\\n\", var);" },
                { "HelpContent", "GaltaTix 使用说明：\r\n\r\n【功能说明】\r\n1.串口设置：选择串口、波特率、编码等。\r\n2.打开串口：打开串口时会自动发送命令，打开任务管理器。\r\n3.关闭串口：关闭串口时会自动发送命令，退出任务管理器。\r\n4.任务管理器：呈现接收到的任务管理器内容。\r\n5.命令行窗口：交互式的收发窗口，分为发送行（行首标识：>>>）与接收行（行首标识：<<<）；当前发送行输入命令后回车发送，行首右键可弹出命令菜单，实现快速输入常用命令或重输上一次发送的内容。\r\n6.printf窗口：菜单栏 printf 按钮弹出，呈现用户的 printf 内容。\r\n7.字体//背景：各窗口标题栏中的字体//背景按钮，可设置字体//背景色，右键按钮恢复默认。\r\n\r\n【快捷键】（命令行窗口）\r\nEnter  —— 发送当前输入\r\nF3     —— 快速重输上一次发送的内容\r\nCtrl+Z —— 撤销当前发送行输入的内容\r\nCtrl+C —— 复制选中文本\r\nCtrl+V —— 粘贴" }
            };

        /// <summary>
        /// English counterpart of Zh, sharing its key set. Values may be shorter than the Chinese
        /// ones (for example "Top" or "Back") to fit the same controls. The same duplicate-key rule
        /// applies: a repeated key throws during static initialization.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> En =
            new System.Collections.Generic.Dictionary<string, string>
            {
                { "AppTitle", "GaltaTix" },
                { "SerialSettings", "Serial Settings" },
                { "Language", "Language" },
                { "Chinese", "Chinese" },
                { "English", "English" },
                { "TopMost", "Top" },
                { "Port", "Port" },
                { "BaudRate", "Baud Rate" },
                { "DataBits", "Data Bits" },
                { "StopBits", "Stop Bits" },
                { "Parity", "Parity" },
                { "Encoding", "Encoding" },
                { "Refresh", "Refresh" },
                { "Open", "Open Port" },
                { "Close", "Close Port" },
                { "OK", "OK" },
                { "Cancel", "Cancel" },
                { "TsBtnSettings", "Timestamp" },
                { "TsDialogTitle", "Timestamp Settings" },
                { "TsSampleData", "sample" },
                { "TsRestoreDefault", "Restore Default Timestamp" },
                { "TsFormat", "Format:" },
                { "TsPrefix", "Prefix:" },
                { "TsSuffix", "Suffix:" },
                { "TsPreview", "Preview:" },
                { "TsErrEmpty", "Timestamp format cannot be empty" },
                { "TsErrInvalid", "Invalid format: use a .NET custom date format string (e.g. HH:mm:ss.fff)" },
                { "Apply", "Apply" },
                { "TaskmgrTitle", "Taskmgr" },
                { "CmdlineTitle", "cmdline" },
                { "FontColor", "Font & Color..." },
                { "ShowTimestamp", "Show Timestamp" },
                { "UpdateSpeed", "Speed" },
                { "Collapse", "Collapse" },
                { "Expand", "Expand" },
                { "RestoreDefaultFont", "Restore Default Font" },
                { "RestoreDefaultBg", "Restore Default Background" },
                { "StatusBarReady", "Port ready" },
                { "StatusBarOpened", "Opened" },
                { "StatusBarClosed", "Port closed" },
                { "PortOpened", "Port opened" },
                { "PortClosed", "Port closed" },
                { "PortOpenFail", "Failed to open port" },
                { "TaskmgrOn", "Taskmgr: ON" },
                { "TaskmgrOff", "Taskmgr: OFF" },
                { "Send", "Send" },
                { "Background", "Background" },
                { "ClearScreen", "Clear" },
                { "Font", "Font" },
                { "Bg", "Back" },
                { "MenuResume", "Resume task" },
                { "MenuSuspend", "Suspend task" },
                { "MenuReset", "Reset task" },
                { "MenuDelete", "Delete task" },
                { "MenuClrblk", "Clear blocked" },
                { "MenuSetpri", "Set priority" },
                { "Help", "Help" },
                { "HelpUsage", "Usage" },
                { "HelpNotes", "Notes" },
                { "HelpNotesContent", "printf notes:\r\n\r\nGaltaTix uses \"\\r\\n\" as the packet tail, \"  \" (two spaces) and \"<>\" as the Task Manager packet headers, and \"ACK:\" (case-insensitive) as the cmdline receive packet header. Therefore your printf packets must NOT start with \"  \", \"<>\" or \"ACK:\", and must end with \"\\r\\n\", so that packets are dispatched to the right windows correctly.\r\n\r\n[Wrong examples]\r\nprintf(\"task_1.\"); // tail is not \"\\r\\n\"\r\nprintf(\"    u%\\r\\n\", var); // header is \"  \"\r\nprintf(\"ack:u%\\r\\n\", var); // header is \"ACK:\"\r\nprintf(\"var:u%\\r\\n<>\\r\\n\", var); // 2nd packet's header is \"<>\"\r\n\r\n[Correct examples]\r\nprintf(\"task_1\\r\\n\");\r\nprintf(\"var:u%\\r\\n\", var);\r\nprintf(\"var:u%\\r\\n\\r\\n\", var);\r\nprintf(\"task_1\\r\\nvar:u%\\r\\n\", var);" },
                { "HelpContent", "GaltaTix help:\r\n\r\n[Features]\r\n1. Serial Settings: select port, baud rate, encoding, etc.\r\n2. Open Port: a command is sent automatically on open to start the Task Manager.\r\n3. Close Port: a command is sent automatically on close to exit the Task Manager.\r\n4. Task Manager: shows the received task manager content.\r\n5. Cmdline: interactive send/receive window with a send line (prefix \">>>\") and receive lines (prefix \"<<<\"); type a command and press Enter to send, right-click at line start for the command menu to quickly input common commands or recall the last sent content.\r\n6. printf window: open via the printf button on the menu bar; shows user printf output.\r\n7. Font//Background: use the font//background buttons in each window's title bar; right-click a button to restore defaults.\r\n\r\n[Shortcuts] (cmdline window)\r\nEnter  -- send current input\r\nF3     -- quickly recall the last sent content\r\nCtrl+Z -- undo current send line input\r\nCtrl+C -- copy selected text\r\nCtrl+V -- paste" }
            };

        /// <summary>
        /// Public mutable static, so assigning it directly has the same effect as SetLanguage, just
        /// without the string mapping. Nothing refreshes controls when it changes; callers must
        /// re-read their labels themselves.
        /// </summary>
        public static Lang Current = Lang.Zh;

        /// <summary>
        /// Returns the text for key in the current language. If the key is absent, it returns the
        /// key itself, so Get("Send") yields the send label but Get("Sned") yields "Sned". A null
        /// key is not caught here, and Dictionary.TryGetValue throws ArgumentNullException for it.
        /// </summary>
        public static string Get(string key)
        {
            // Chooses the table once per call from Current. Any value other than Zh selects En.
            var dict = Current == Lang.Zh ? Zh : En;
            string val;
            // TryGetValue avoids the KeyNotFoundException that the indexer would raise, which
            // makes the echo-the-key fallback possible.
            return dict.TryGetValue(key, out val) ? val : key;
        }

        /// <summary>
        /// Maps a language code string to Current. The code is compared exactly, so only "en"
        /// selects English.
        /// </summary>
        public static void SetLanguage(string code)
        {
            // Ordinal, case-sensitive equality means "EN", "en-US", the empty string and null all
            // fall through to Chinese. For example, SetLanguage("en") then Get("Open") gives "Open
            // Port", while SetLanguage("EN") then Get("Open") gives the Chinese text.
            Current = (code == "en") ? Lang.En : Lang.Zh;
        }
    }
}
