/*
 * Checks that the tray menu's Exit releases what the program holds. Afterwards the icon is hidden,
 * the hotkey can be registered again, and clipboard changes are no longer captured. ExitTestsLast
 * orders this collection after all the others.
 */
using System.Windows.Forms;
using Ctrlvc.Core;
using Ctrlvc.UI;
using Xunit;
using Xunit.Abstractions;

namespace Ctrlvc.Tests;

public sealed class ExitTests
{
    [Fact]
    public void Exit_hides_the_icon_and_releases_the_hotkey_and_the_clipboard_listener()
    {
        var context = new TrayApplicationContext(Ui.NewDataFolder());
        var history = Ui.Part<ClipboardHistoryManager>(context, "_history");
        Ui.MenuItem(context, "Exit").PerformClick();

        Assert.False(Ui.Part<NotifyIcon>(context, "_trayIcon").Visible);
        // A new HotkeyManager with the same modifiers registers only if Exit unregistered the old
        // hotkey.
        using var hotkeys = new HotkeyManager(HotkeyOptions.CtrlShift.Modifiers);
        Assert.True(Ui.Part<bool>(hotkeys, "_registered"));
        Ui.CopyElsewhere("after exit");
        // After pumping, a history still at zero shows that the clipboard listener was removed.
        Ui.Pump(500);
        Assert.Equal(0, history.Count);
    }
}

/// <summary>
/// Runs ExitTests after all others: Application.Exit closes and disposes every form of the process
/// and ends its message loop.
/// </summary>
public sealed class ExitTestsLast : ITestCollectionOrderer
{
    /// <summary>
    /// OrderBy on a bool puts false before true, so only the collection ending in ExitTests moves
    /// last; the stable sort keeps the others in their order.
    /// </summary>
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
        testCollections.OrderBy(c => c.DisplayName.EndsWith(nameof(ExitTests)));
}
