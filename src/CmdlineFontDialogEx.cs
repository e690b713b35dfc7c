/*
 * Extends the standard font dialog with two color-picker buttons and a highlight checkbox, and
 * hides its underline and strikeout options. HookProc is the entry point: on WM_INITDIALOG it
 * records the dialog handle and calls AddCustomControls. That method hides those options, places
 * the new controls in the column where the underline checkbox sat, and gives them a font it
 * creates. Later WM_COMMAND messages from the new controls open a ColorDialog or read the checkbox
 * into the public properties, which the caller reads after ShowDialog returns. RunDialog deletes
 * the created font once the dialog closes.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GaltaTix
{
    /// <summary>
    /// The public properties are both input and output: setting the colors before showing the
    /// dialog seeds the color pickers, and all three are read afterwards. A color changes only when
    /// the user confirms a ColorDialog, and HighlightCmdWord changes only when the checkbox is
    /// clicked.
    /// </summary>
    public sealed class CmdlineFontDialogEx : FontDialog
    {
        public Color CmdWordColor { get; set; }
        public Color NormalColor { get; set; }
        public bool HighlightCmdWord { get; set; }

        /// <summary>
        /// Control IDs for the added controls. They come back as the low word of wParam in
        /// WM_COMMAND, so they must not clash with the IDs of the dialog's own controls.
        /// </summary>
        private const int BtnSendId = 0x9001;
        private const int BtnRecvId = 0x9002;
        private const int ChkHighlightId = 0x9003;
        private const int FW_REGULAR = 400;
        private const int FW_MEDIUM = 500;
        private const int FW_SEMIBOLD = 600;
        private const int FW_BOLD = 700;
        private const byte DEFAULT_CHARSET = 1;
        private const byte OUT_TT_ONLY_PRECIS = 7;
        private const byte CLIP_DEFAULT_PRECIS = 0;
        private const byte CLEARTYPE_QUALITY = 5;
        private const byte DEFAULT_PITCH = 0;
        private const byte FF_DONTCARE = 0;
        private const int WM_INITDIALOG = 0x0110;
        private const int WM_COMMAND = 0x0111;
        private const uint WS_CHILD = 0x40000000;
        private const uint WS_VISIBLE = 0x10000000;
        private const uint WS_TABSTOP = 0x00010000;
        private const uint BS_PUSHBUTTON = 0x00000000;
        private const uint BS_AUTOCHECKBOX = 0x00000003;
        private const int BM_GETCHECK = 0x00F0;
        private const int BST_CHECKED = 1;
        private const int BST_UNCHECKED = 0;
        private const int SW_HIDE = 0;
        private const int WM_SETFONT = 0x0030;
        private const int DEFAULT_GUI_FONT = 17;

        /// <summary>
        /// Handle of the font dialog, set on WM_INITDIALOG. Every lookup and every added control
        /// uses it as the parent, and it owns the color dialogs.
        /// </summary>
        private nint _hDlg = IntPtr.Zero;
        private nint _hBtnSend = IntPtr.Zero;
        private nint _hBtnRecv = IntPtr.Zero;
        private nint _hChkHighlight = IntPtr.Zero;
        /// <summary>
        /// Font created by AddCustomControls and owned here. It stays zero if creation failed, so
        /// the stock fallback font is never passed to DeleteObject in RunDialog.
        /// </summary>
        private nint _hFont = IntPtr.Zero;

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern nint CreateWindowEx(
            uint dwExStyle,
            string lpClassName,
            string lpWindowName,
            uint dwStyle,
            int x,
            int y,
            int nWidth,
            int nHeight,
            nint hWndParent,
            nint hMenu,
            nint hInstance,
            nint lpParam
        );

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowText(nint hWnd, System.Text.StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowTextLength(nint hWnd);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern nint SendMessage(nint hWnd, int Msg, nint wParam, nint lParam);

        [DllImport("gdi32.dll")]
        private static extern nint GetStockObject(int fnObject);

        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        private static extern nint CreateFontIndirect(ref LOGFONT lplf);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(nint hObject);

        /// <summary>
        /// Managed mirror of the GDI LOGFONT structure. Its CharSet.Auto agrees with
        /// CreateFontIndirect's, so the face name is marshalled in the width the call expects.
        /// SizeConst 32 matches the fixed face-name buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct LOGFONT
        {
            public int lfHeight;
            public int lfWidth;
            public int lfEscapement;
            public int lfOrientation;
            public int lfWeight;
            public byte lfItalic;
            public byte lfUnderline;
            public byte lfStrikeOut;
            public byte lfCharSet;
            public byte lfOutPrecision;
            public byte lfClipPrecision;
            public byte lfQuality;
            public byte lfPitchAndFamily;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string lfFaceName;
        }

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(nint hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        private static extern bool ScreenToClient(nint hWnd, ref POINT lpPoint);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(nint hWnd, int nCmdShow);

        [DllImport("uxtheme.dll")]
        private static extern int SetWindowTheme(nint hwnd, string pszSubAppName, string pszSubIdList);

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Runs for every message the dialog receives. Returning 1 for the three added control IDs
        /// marks the message handled and keeps it from the base hook. Every other message,
        /// including WM_INITDIALOG once the controls are added, falls through to base.HookProc.
        /// </summary>
        protected override nint HookProc(nint hWnd, int msg, IntPtr wparam, nint lparam)
        {
            if (msg == WM_INITDIALOG)
            {
                _hDlg = hWnd;
                AddCustomControls();
            }
            else if (msg == WM_COMMAND)
            {
                // The control ID is the low 16 bits of wParam; for example, a wParam of 0x00009001
                // gives 0x9001, which is BtnSendId.
                int id = (int)(wparam.ToInt64() & 0xFFFF);
                if (id == BtnSendId)
                {
                    // Owning the color dialog by the font dialog's handle makes it modal over that
                    // dialog. The property changes only on OK, and the dialog is disposed either
                    // way.
                    var cd = new ColorDialog();
                    try
                    {
                        cd.FullOpen = true;
                        cd.Color = CmdWordColor;
                        if (cd.ShowDialog(new Win32Window(_hDlg)) == DialogResult.OK)
                            CmdWordColor = cd.Color;
                    }
                    finally { cd.Dispose(); }
                    return 1;
                }
                else if (id == BtnRecvId)
                {
                    var cd = new ColorDialog();
                    try
                    {
                        cd.FullOpen = true;
                        cd.Color = NormalColor;
                        if (cd.ShowDialog(new Win32Window(_hDlg)) == DialogResult.OK)
                            NormalColor = cd.Color;
                    }
                    finally { cd.Dispose(); }
                    return 1;
                }
                else if (id == ChkHighlightId)
                {
                    // The checkbox is an auto-checkbox, so it has already toggled itself by the
                    // time WM_COMMAND arrives. Its state is therefore read back rather than
                    // flipped here.
                    int check = (int)SendMessage(_hChkHighlight, BM_GETCHECK, IntPtr.Zero, IntPtr.Zero);
                    HighlightCmdWord = (check == BST_CHECKED);
                    return 1;
                }
            }
            return base.HookProc(hWnd, msg, wparam, lparam);
        }

        /// <summary>
        /// Must run after _hDlg is set, because every lookup and every new control depends on it.
        /// </summary>
        private void AddCustomControls()
        {
            // Captions are matched in both Chinese and English, so the options are hidden
            // whichever language the system dialog uses.
            HideControl("删除线");
            HideControl("Strikeout");
            HideControl("Underline");
            HideControl("下划线");

            // The underline checkbox is still found after it has been hidden, because child
            // enumeration includes hidden windows. Its left edge becomes the column for the new
            // controls.
            nint hChkCtrl = GetDlgItemByCaption(_hDlg, "下划线");
            if (hChkCtrl == IntPtr.Zero)
                hChkCtrl = GetDlgItemByCaption(_hDlg, "Underline");
            nint hEffectsCtrl = GetDlgItemByCaption(_hDlg, "效果");
            if (hEffectsCtrl == IntPtr.Zero)
                hEffectsCtrl = GetDlgItemByCaption(_hDlg, "Effects");

            // Fallback layout in dialog client pixels; left keeps 23 when no underline checkbox is
            // found.
            int left = 23;
            int btnW = 144;
            int btnH = 28;
            int gap = 4;

            if (hChkCtrl != IntPtr.Zero)
            {
                RECT r;
                // GetWindowRect gives screen coordinates, so the corner is converted to the
                // dialog's client coordinates before it is used to place child windows.
                GetWindowRect(hChkCtrl, out r);
                POINT p = new POINT { X = r.Left, Y = r.Top };
                ScreenToClient(_hDlg, ref p);
                left = p.X;
            }

            LOGFONT lf = new LOGFONT();
            // A negative height asks for a character height of 12 logical units rather than a cell
            // height.
            lf.lfHeight = -12;
            lf.lfWeight = FW_REGULAR;
            lf.lfCharSet = DEFAULT_CHARSET;
            lf.lfOutPrecision = OUT_TT_ONLY_PRECIS;
            lf.lfClipPrecision = CLIP_DEFAULT_PRECIS;
            lf.lfQuality = CLEARTYPE_QUALITY;
            lf.lfPitchAndFamily = DEFAULT_PITCH | FF_DONTCARE;
            lf.lfFaceName = "Segoe UI";
            // Only a font created here is kept in _hFont for deletion later. If creation fails,
            // the stock GUI font is used instead and _hFont stays zero.
            nint hFont = CreateFontIndirect(ref lf);
            _hFont = hFont;
            if (hFont == IntPtr.Zero)
                hFont = GetStockObject(DEFAULT_GUI_FONT);

            // Three rows sit 32 pixels apart (height 28 plus a gap of 4): the normal-color button
            // at 242, the command-color button at 274 and the checkbox at 306.
            int topBtn = 242;
            int topChk = topBtn + btnH + gap;
            int topBtn2 = topChk + btnH + gap;
            // The button with BtnRecvId edits NormalColor and the one with BtnSendId edits
            // CmdWordColor, as the WM_COMMAND branches in HookProc show.
            _hBtnRecv  = CreateWindowEx(0, "Button", "普通字颜色", WS_CHILD | WS_VISIBLE | WS_TABSTOP | BS_PUSHBUTTON, left, topBtn, btnW, btnH, _hDlg, BtnRecvId, IntPtr.Zero, IntPtr.Zero);
            _hBtnSend  = CreateWindowEx(0, "Button", "命令字颜色", WS_CHILD | WS_VISIBLE | WS_TABSTOP | BS_PUSHBUTTON, left, topChk, btnW, btnH, _hDlg, BtnSendId, IntPtr.Zero, IntPtr.Zero);

            int chkW = 85;
            // Right-aligns the narrower checkbox with the buttons. With left at 23, chkLeft is 23
            // + 144 - 85 = 82, so all three controls end at 167.
            int chkLeft = left + btnW - chkW;
            _hChkHighlight = CreateWindowEx(0, "Button", "命令字高亮", WS_CHILD | WS_VISIBLE | WS_TABSTOP | BS_AUTOCHECKBOX, chkLeft, topBtn2, chkW, btnH, _hDlg, ChkHighlightId, IntPtr.Zero, IntPtr.Zero);

            if (hFont != IntPtr.Zero)
            {
                // An lParam of 1 makes the control redraw.
                SendMessage(_hBtnSend, WM_SETFONT, hFont, 1);
                SendMessage(_hBtnRecv, WM_SETFONT, hFont, 1);
                SendMessage(_hChkHighlight, WM_SETFONT, hFont, 1);
            }
            // Sends 1 or 0 taken from HighlightCmdWord to the checkbox, so it opens showing the
            // current value.
            SendMessage(_hChkHighlight, 241, HighlightCmdWord ? 1 : 0, IntPtr.Zero);
            // Each theme call is wrapped, so a failing uxtheme call leaves the controls with their
            // default look instead of aborting the dialog setup.
            try { SetWindowTheme(_hBtnSend, "Explorer", null); } catch { }
            try { SetWindowTheme(_hBtnRecv, "Explorer", null); } catch { }
            try { SetWindowTheme(_hChkHighlight, "Explorer", null); } catch { }
        }

        protected override bool RunDialog(IntPtr hWndOwner)
        {
            // The new controls' font lives as long as the dialog, so it is deleted once it closes.
            try { return base.RunDialog(hWndOwner); }
            finally { if (_hFont != IntPtr.Zero) { DeleteObject(_hFont); _hFont = IntPtr.Zero; } }
        }

        private nint GetDlgItemByCaption(nint hDlg, string caption)
        {
            nint found = IntPtr.Zero;
            // Returns the first child whose caption starts with the given text, so "下划线(U)" matches
            // "下划线", or zero if none does.
            EnumChildWindows(hDlg, (hChild, lp) =>
            {
                if (GetTextOf(hChild).StartsWith(caption))
                {
                    found = hChild;
                    // Returning false stops the enumeration, so the first match in enumeration
                    // order wins.
                    return false;
                }
                return true;
            }, IntPtr.Zero);
            return found;
        }

        private void HideControl(string keyword)
        {
            EnumChildWindows(_hDlg, (hChild, lp) =>
            {
                string text = GetTextOf(hChild);
                // This is a substring match, and the enumeration continues by returning true, so
                // every child whose caption contains the keyword is hidden, not just the first.
                if (text.IndexOf(keyword) >= 0)
                    ShowWindow(hChild, SW_HIDE);
                return true;
            }, IntPtr.Zero);
        }

        private static string GetTextOf(nint hWnd)
        {
            int len = GetWindowTextLength(hWnd);
            if (len == 0) return "";
            // One extra slot is left for the terminating null, and Capacity is passed as the
            // maximum so GetWindowText can copy the full caption.
            var sb = new System.Text.StringBuilder(len + 1);
            GetWindowText(hWnd, sb, sb.Capacity);
            // Mnemonic markers are dropped, so "Stri&keout" reads "Strikeout".
            return sb.ToString().Replace("&", "");
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool EnumChildWindows(nint hWndParent, EnumChildWindowsProc lpEnumFunc, nint lParam);
        private delegate bool EnumChildWindowsProc(nint hWnd, nint lParam);

        /// <summary>
        /// Wraps a raw window handle as an IWin32Window so it can be passed as the owner to
        /// ShowDialog.
        /// </summary>
        private sealed class Win32Window : IWin32Window
        {
            public nint Handle { get; private set; }
            public Win32Window(nint h) { Handle = h; }
        }
    }
}
