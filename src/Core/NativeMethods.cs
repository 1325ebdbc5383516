/*
 * Declares the Win32 message IDs, hotkey modifier flags, key codes and user32 imports that the
 * program calls directly. PasteExecutor, for one, brings a window to the front with
 * SetForegroundWindow and fakes Ctrl+V with four keybd_event calls.
 */
using System.Runtime.InteropServices;

namespace Ctrlvc.Core;

/// <summary>
/// user32 calls for the clipboard listener, the global hotkey and pasting into another window.
/// </summary>
internal static class NativeMethods
{
    public const int WM_CLIPBOARDUPDATE = 0x031D;
    public const int WM_HOTKEY = 0x0312;

    /// <summary>
    /// These modifier flags are single bits, so a combination such as Ctrl+Shift is their bitwise
    /// OR, passed as fsModifiers to RegisterHotKey.
    /// </summary>
    public const uint MOD_ALT = 0x0001;
    public const uint MOD_CONTROL = 0x0002;
    public const uint MOD_SHIFT = 0x0004;
    public const uint MOD_WIN = 0x0008;

    public const byte VK_CONTROL = 0x11;
    /// <summary>
    /// VK_V is a uint while keybd_event takes a byte, so callers cast it; KEYEVENTF_KEYUP in
    /// dwFlags marks a key release, and 0 marks a press.
    /// </summary>
    public const uint VK_V = 0x56;
    public const uint KEYEVENTF_KEYUP = 0x0002;

    [DllImport("user32.dll")]
    public static extern uint GetClipboardSequenceNumber();

    [DllImport("user32.dll")]
    public static extern bool AddClipboardFormatListener(IntPtr hwnd);

    [DllImport("user32.dll")]
    public static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

    [DllImport("user32.dll")]
    public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll")]
    public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    [DllImport("user32.dll")]
    public static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);
}
