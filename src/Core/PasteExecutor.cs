using System.Windows.Forms;
using Ctrlvc.Models;

namespace Ctrlvc.Core;

/// <summary>
/// Puts history items back on the clipboard and pastes them into another window.
/// </summary>
public sealed class PasteExecutor
{
    private readonly ClipboardMonitor _monitor;

    public PasteExecutor(ClipboardMonitor monitor)
    {
        _monitor = monitor;
    }

    /// <summary>
    /// The monitor is told first, so the program's own clipboard write is not captured again.
    /// </summary>
    public void Copy(ClipItem item)
    {
        _monitor.NotifySelfInducedChange();
        Clipboard.SetText(item.Payload);
    }

    /// <summary>
    /// Copies the item, brings the target window to the front and sends it Ctrl+V, as a user
    /// pasting by hand would.
    /// </summary>
    public void PasteInto(ClipItem item, IntPtr target)
    {
        Copy(item);
        NativeMethods.SetForegroundWindow(target);
        NativeMethods.keybd_event(NativeMethods.VK_CONTROL, 0, 0, UIntPtr.Zero);
        NativeMethods.keybd_event((byte)NativeMethods.VK_V, 0, 0, UIntPtr.Zero);
        NativeMethods.keybd_event((byte)NativeMethods.VK_V, 0, NativeMethods.KEYEVENTF_KEYUP, UIntPtr.Zero);
        NativeMethods.keybd_event(NativeMethods.VK_CONTROL, 0, NativeMethods.KEYEVENTF_KEYUP, UIntPtr.Zero);
    }
}
