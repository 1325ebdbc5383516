using System.Windows.Forms;
using Ctrlvc.Models;

namespace Ctrlvc.Core;

/// <summary>
/// Listens to system clipboard changes. Only TEXT clips are captured. Images,
/// files and other formats are intentionally ignored.
/// </summary>
public sealed class ClipboardMonitor : IDisposable
{
    private readonly ListenerWindow _window;
    private readonly ClipboardHistoryManager _history;
    /// <summary>
    /// Zero means no change made by the app is pending.
    /// </summary>
    private uint _lastSelfSetSequence;

    /// <summary>
    /// True while a QuickPick is open. The monitor keeps running but the captured item is dropped
    /// so the QuickPick session's own clipboard writes don't pollute the history.
    /// </summary>
    public bool IsPaused { get; set; }

    public event Action<ClipboardHistoryManager.AddResult, ClipType>? ItemCaptured;

    public ClipboardMonitor(ClipboardHistoryManager history)
    {
        _history = history;
        _window = new ListenerWindow(OnClipboardUpdate);
    }

    /// <summary>Call before setting clipboard contents from within the app.</summary>
    public void NotifySelfInducedChange()
    {
        // The next clipboard update will have this sequence number + maybe 1.
        _lastSelfSetSequence = NativeMethods.GetClipboardSequenceNumber() + 1;
    }

    private void OnClipboardUpdate()
    {
        // Ignore changes we caused ourselves (Copy, Options, paste menu, etc.).
        if (NativeMethods.GetClipboardSequenceNumber() == _lastSelfSetSequence) return;
        // Pausing is checked after the self-change test. A paused session still drops everything,
        // including clips copied from other apps.
        if (IsPaused) return;

        try
        {
            // TEXT only: skip if there's no text format. Images/files/HTML are ignored.
            if (Clipboard.ContainsText())
            {
                var text = Clipboard.GetText();
                // An empty string is never stored, even when the clipboard reports a text format.
                if (!string.IsNullOrEmpty(text))
                {
                    var result = _history.AddText(text);
                    // This is raised for every result, including skips, so listeners can report
                    // why nothing was added.
                    ItemCaptured?.Invoke(result, ClipType.Text);
                }
            }
        }
        catch
        {
            // Clipboard may be in use by another app: ignore.
        }
    }

    public void Dispose() => _window.Dispose();

    /// <summary>Hidden window that receives WM_CLIPBOARDUPDATE via AddClipboardFormatListener.</summary>
    private sealed class ListenerWindow : NativeWindow, IDisposable
    {
        private readonly Action _onUpdate;

        public ListenerWindow(Action onUpdate)
        {
            _onUpdate = onUpdate;
            CreateHandle(new CreateParams { Caption = "CtrlvcListener" });
            NativeMethods.AddClipboardFormatListener(Handle);
        }

        /// <summary>
        /// Messages are passed on to base.WndProc after handling, so default processing still runs.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == NativeMethods.WM_CLIPBOARDUPDATE)
            {
                _onUpdate();
            }
            base.WndProc(ref m);
        }

        public void Dispose()
        {
            // The listener must be removed while the handle is still valid, which is why this
            // comes before ReleaseHandle. As in HotkeyManager, the window is released, not destroyed.
            NativeMethods.RemoveClipboardFormatListener(Handle);
            ReleaseHandle();
        }
    }
}
