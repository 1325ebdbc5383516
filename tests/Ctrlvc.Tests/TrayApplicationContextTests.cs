using System.Windows.Forms;
using Ctrlvc.Core;
using Ctrlvc.UI;
using Xunit;

namespace Ctrlvc.Tests;

public sealed class TrayApplicationContextTests
{
    [Fact]
    public void Start_writes_the_defaults_and_builds_the_tray_menu_that_pauses_and_follows_the_language()
    {
        var dir = Ui.NewDataFolder();
        var context = new TrayApplicationContext(dir);
        try
        {
            Assert.Contains("HotkeyModifiers=CtrlShift", File.ReadAllText(Path.Combine(dir, "config.ini")));
            var tray = Ui.Part<NotifyIcon>(context, "_trayIcon");
            Assert.True(tray.Visible);
            Assert.Equal("CTRLVC — History: 0/200", tray.Text);
            Assert.Equal(new[] { "Open history", "Settings", "Pause", "Clear history", "Exit" },
                tray.ContextMenuStrip!.Items.OfType<ToolStripMenuItem>().Select(i => i.Text));

            Ui.MenuItem(context, "Pause").PerformClick();
            Assert.True(Ui.Part<ClipboardMonitor>(context, "_monitor").IsPaused);

            Loc.SetLanguage("es");
            var rebuilt = tray.ContextMenuStrip!.Items.OfType<ToolStripMenuItem>().ToList();
            Assert.Equal("Abrir historial", rebuilt[0].Text);
            Assert.True(rebuilt.Single(i => i.Text == "Pausa").Checked);
            Assert.StartsWith("CTRLVC — Historial: 0/200", tray.Text);
        }
        finally
        {
            Ui.Exit(context);
        }
    }

    [Fact]
    public void Exit_hides_the_icon_and_releases_the_hotkey_and_the_clipboard_listener()
    {
        var context = new TrayApplicationContext(Ui.NewDataFolder());
        var history = Ui.Part<ClipboardHistoryManager>(context, "_history");
        Ui.Exit(context);

        Assert.False(Ui.Part<NotifyIcon>(context, "_trayIcon").Visible);
        using var hotkeys = new HotkeyManager(HotkeyOptions.CtrlShift.Modifiers);
        Assert.True(Ui.Part<bool>(hotkeys, "_registered"));
        Ui.CopyElsewhere("after exit");
        Ui.Pump(500);
        Assert.Equal(0, history.Count);
    }
}
