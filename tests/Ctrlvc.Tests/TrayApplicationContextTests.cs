/*
 * Drives the tray context as a user would, on a fresh data folder: it reads private parts by field
 * name, clicks menu items by English text and answers confirmation boxes in advance. Each test
 * ends with Ui.Close, which also restores English.
 */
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

            // The item is found by its English label, so it is clicked before the language
            // changes.
            Ui.MenuItem(context, "Pause").PerformClick();
            Assert.True(Ui.Part<ClipboardMonitor>(context, "_monitor").IsPaused);

            Loc.SetLanguage("es");
            var rebuilt = tray.ContextMenuStrip!.Items.OfType<ToolStripMenuItem>().ToList();
            Assert.Equal("Abrir historial", rebuilt[0].Text);
            // Switching to Spanish rebuilds the menu items, and the paused state must carry over
            // as a check mark.
            Assert.True(rebuilt.Single(i => i.Text == "Pausa").Checked);
            Assert.StartsWith("CTRLVC — Historial: 0/200", tray.Text);
        }
        finally
        {
            // Runs even when an assertion fails, so hotkeys and the monitor don't outlive the
            // test.
            Ui.Close(context);
        }
    }

    [Fact]
    public void Clear_history_from_the_tray_menu_clears_only_once_confirmed()
    {
        var dir = Ui.NewDataFolder();
        var context = new TrayApplicationContext(dir);
        try
        {
            var history = Ui.Part<ClipboardHistoryManager>(context, "_history");
            history.AddText("kept until confirmed");

            // The answer is armed before the click because the box blocks inside PerformClick;
            // declining keeps the entry.
            Ui.AnswerNextMessageBox(ok: false);
            Ui.MenuItem(context, "Clear history").PerformClick();
            Assert.Equal(1, history.Count);

            Ui.AnswerNextMessageBox(ok: true);
            Ui.MenuItem(context, "Clear history").PerformClick();
            Assert.Equal(0, history.Count);
            // Confirming also empties the history file on disk.
            Assert.Equal("", File.ReadAllText(Path.Combine(dir, "history.txt")));
        }
        finally
        {
            Ui.Close(context);
        }
    }
}
