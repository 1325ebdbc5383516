using System.Windows.Forms;

namespace Ctrlvc.Core;

/// <summary>
/// Centralized place for the process-wide hotkey: V combined with the
/// configured modifier keys.
/// </summary>
public sealed class HotkeyManager : IDisposable
{
    /// <summary>
    /// Ids passed to RegisterHotKey must be unique per window. Unregister uses the same id, so it
    /// must stay fixed.
    /// </summary>
    private const int HotkeyId = 0xA001; // unique within this process

    private readonly HiddenWindow _window;
    private bool _registered;

    public event Action? QuickPickRequested;

    public HotkeyManager(uint initialModifiers)
    {
        _window = new HiddenWindow(() => QuickPickRequested?.Invoke());
        Register(initialModifiers);
    }

    /// <summary>Switches the global hotkey to a different modifier combination.</summary>
    public void ChangeModifiers(uint newModifiers)
    {
        // The old combination is released first, because registering a second combination under
        // the same id would otherwise fail.
        if (_registered)
        {
            NativeMethods.UnregisterHotKey(_window.Handle, HotkeyId);
            _registered = false;
        }
        Register(newModifiers);
    }

    private void Register(uint modifiers)
    {
        // Registration fails when another program already owns the combination. _registered then
        // stays false and the hotkey simply does nothing.
        _registered = NativeMethods.RegisterHotKey(_window.Handle, HotkeyId, modifiers, NativeMethods.VK_V);
    }

    public void Dispose()
    {
        if (_registered) NativeMethods.UnregisterHotKey(_window.Handle, HotkeyId);
        _window.Dispose();
    }

    /// <summary>Hidden window. Receives WM_HOTKEY directly.</summary>
    private sealed class HiddenWindow : NativeWindow, IDisposable
    {
        private readonly Action _onHotkey;

        public HiddenWindow(Action onHotkey)
        {
            _onHotkey = onHotkey;
            CreateHandle(new CreateParams { Caption = "ClipboardPlusHotkeyWindow" });
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == NativeMethods.WM_HOTKEY)
            {
                _onHotkey();
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// The window is released, not destroyed: Mono's X11 driver throws on destroying a window
        /// that belongs to no control. Dispose runs at exit, and the window ends with the program.
        /// </summary>
        public void Dispose() => ReleaseHandle();
    }
}
