using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RiMAP.Common;

/// <summary>
/// Relabels the Yes, No and Cancel buttons of the message boxes that this thread shows between
/// Register and Unregister. It hooks the thread's window procedure returns and, when a dialog
/// (class "#32770") finishes WM_INITDIALOG, sets the text of the buttons with those ids.
/// </summary>
public static class MessageBoxManager
{
    private const int WH_CALLWNDPROCRET = 12;
    private const int WM_INITDIALOG = 0x0110;
    private const int IDCANCEL = 2;
    private const int IDYES = 6;
    private const int IDNO = 7;

    [StructLayout(LayoutKind.Sequential)]
    private struct CWPRETSTRUCT
    {
        public IntPtr lResult;
        public IntPtr lParam;
        public IntPtr wParam;
        public uint message;
        public IntPtr hwnd;
    }

    private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

    // Held in a static field so the delegate handed to Windows is not collected.
    private static readonly HookProc _hookProc = MessageBoxHookProc;

    [ThreadStatic]
    private static IntPtr _hHook;

    public static string Yes { get; set; } = "&Yes";
    public static string No { get; set; } = "&No";
    public static string Cancel { get; set; } = "Cancel";

    /// <summary>
    /// A second Register on the same thread before Unregister does nothing.
    /// </summary>
    public static void Register()
    {
        if (_hHook != IntPtr.Zero)
            return;

        _hHook = SetWindowsHookEx(WH_CALLWNDPROCRET, _hookProc, IntPtr.Zero, GetCurrentThreadId());
    }

    public static void Unregister()
    {
        if (_hHook == IntPtr.Zero)
            return;

        UnhookWindowsHookEx(_hHook);
        _hHook = IntPtr.Zero;
    }

    private static IntPtr MessageBoxHookProc(int nCode, IntPtr wParam, IntPtr lParam)
    {
        if (nCode >= 0)
        {
            var msg = Marshal.PtrToStructure<CWPRETSTRUCT>(lParam);
            if (msg.message == WM_INITDIALOG && IsDialog(msg.hwnd))
            {
                SetDlgItemText(msg.hwnd, IDYES, Yes);
                SetDlgItemText(msg.hwnd, IDNO, No);
                SetDlgItemText(msg.hwnd, IDCANCEL, Cancel);
            }
        }
        return CallNextHookEx(_hHook, nCode, wParam, lParam);
    }

    private static bool IsDialog(IntPtr hwnd)
    {
        var className = new StringBuilder(10);
        GetClassName(hwnd, className, className.Capacity);
        return className.ToString() == "#32770";
    }

    #region Win32
    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);

    [DllImport("user32.dll")]
    private static extern bool UnhookWindowsHookEx(IntPtr idHook);

    [DllImport("user32.dll")]
    private static extern IntPtr CallNextHookEx(IntPtr idHook, int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool SetDlgItemText(IntPtr hDlg, int nIDDlgItem, string lpString);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

    [DllImport("kernel32.dll")]
    private static extern int GetCurrentThreadId();
    #endregion
}
