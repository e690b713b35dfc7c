/*
 * Shows the standard font dialog with its underline and strikeout options hidden. On WM_INITDIALOG
 * the hook records the dialog handle and hides every child whose caption contains the Chinese or
 * English name of either option, with mnemonic markers removed. Every message then goes on to the
 * base hook.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GaltaTix
{
    public sealed class TaskmgrFontDialogEx : FontDialog
    {
        private const int WM_INITDIALOG = 0x0110;
        private const int SW_HIDE = 0;
        private nint _hDlg = IntPtr.Zero;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowText(nint hWnd, System.Text.StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowTextLength(nint hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(nint hWnd, int nCmdShow);

        protected override nint HookProc(nint hWnd, int msg, IntPtr wparam, IntPtr lparam)
        {
            if (msg == WM_INITDIALOG)
            {
                // HideControl enumerates the children of _hDlg, so the handle must be set before
                // the calls below.
                _hDlg = hWnd;
                HideControl("删除线");
                HideControl("Strikeout");
                HideControl("Underline");
                HideControl("下划线");
            }
            return base.HookProc(hWnd, msg, wparam, lparam);
        }

        private void HideControl(string keyword)
        {
            // The enumeration always continues by returning true, so every matching child is
            // hidden, not only the first.
            EnumChildWindows(_hDlg, (hChild, lp) =>
            {
                string text = GetTextOf(hChild);
                if (text.IndexOf(keyword) >= 0)
                    ShowWindow(hChild, SW_HIDE);
                return true;
            }, IntPtr.Zero);
        }

        private static string GetTextOf(nint hWnd)
        {
            int len = GetWindowTextLength(hWnd);
            if (len == 0) return "";
            // One extra slot is left for the terminating null.
            var sb = new System.Text.StringBuilder(len + 1);
            GetWindowText(hWnd, sb, sb.Capacity);
            // Mnemonic markers are dropped, so "Stri&keout" reads "Strikeout".
            return sb.ToString().Replace("&", "");
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool EnumChildWindows(nint hWndParent, EnumChildWindowsProc lpEnumFunc, nint lParam);
        private delegate bool EnumChildWindowsProc(nint hWnd, nint lParam);
    }
}
