/*
 * Runs the full tray context, so the clipboard listener and the hotkey work as they do in the
 * program. xdotool presses real keys. Ui.Part reads private fields, and the Ui pump helpers run
 * the message loop until updates or hotkey messages arrive.
 */
using System.Windows.Forms;
using Ctrlvc.Core;
using Ctrlvc.UI;
using Xunit;

namespace Ctrlvc.Tests;

public sealed class ClipboardMonitorTests
{
    [Fact]
    public void Copies_elsewhere_are_captured_but_not_the_programs_own_nor_those_made_while_paused()
    {
        var context = new TrayApplicationContext(Ui.NewDataFolder());
        try
        {
            var history = Ui.Part<ClipboardHistoryManager>(context, "_history");
            var monitor = Ui.Part<ClipboardMonitor>(context, "_monitor");

            Ui.CopyElsewhere("first");
            Assert.True(Ui.PumpUntil(() => history.GetNewest()?.Payload == "first"));

            // Notifies the monitor before the program's own write, in the same order
            // PasteExecutor.Copy uses.
            monitor.NotifySelfInducedChange();
            Clipboard.SetText("own write");
            monitor.IsPaused = true;
            Ui.CopyElsewhere("while paused");
            // Pumping while paused lets the paused copy's update arrive and be ignored before
            // capture resumes.
            Ui.Pump(300);
            monitor.IsPaused = false;
            Ui.CopyElsewhere("last\nof two lines");
            // Updates arrive in order: once the last copy is in, the two before it were seen.
            Assert.True(Ui.PumpUntil(() => history.GetNewest()?.Payload == "last\nof two lines"));
            Assert.Equal(new[] { "last\nof two lines", "first" }, history.GetNewestFirst(10).Select(i => i.Payload));
        }
        finally
        {
            Ui.Close(context);
        }
    }

    [Fact]
    public void The_hotkey_follows_the_chosen_modifiers()
    {
        using var hotkeys = new HotkeyManager(HotkeyOptions.CtrlShift.Modifiers);
        var requests = 0;
        hotkeys.QuickPickRequested += () => requests++;

        Ui.Run("xdotool", "key ctrl+shift+v");
        Assert.True(Ui.PumpUntil(() => requests == 1));

        // After the change, Ctrl+Shift+V must no longer fire, and only Ctrl+Alt+V adds the second
        // request.
        hotkeys.ChangeModifiers(HotkeyOptions.CtrlAlt.Modifiers);
        Ui.Run("xdotool", "key ctrl+shift+v");
        Ui.Run("xdotool", "key ctrl+alt+v");
        Assert.True(Ui.PumpUntil(() => requests == 2));
        // Extra pumping gives any stray hotkey message time to arrive before the count is checked.
        Ui.Pump(300);
        Assert.Equal(2, requests);
    }
}
