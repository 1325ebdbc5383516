/*
 * Runs the app without a main window. It builds the config, history, clipboard monitor, hotkeys
 * and paste executor from one base folder and wires them together. It keeps the tray tooltip and
 * menu in step with the history size and the current language. The global hotkey opens the quick
 * picker aimed at the window that was in front, a left click opens the main list, and exit
 * releases the hotkeys and the monitor before ending the message loop.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Ctrlvc.Core;

namespace Ctrlvc.UI;

/// <summary>
/// Owns the tray icon, hotkeys, clipboard monitor and the UI forms.
/// </summary>
public sealed class TrayApplicationContext : ApplicationContext
{
    private readonly string _baseDir;
    private readonly ConfigManager _config;
    private readonly ClipboardHistoryManager _history;
    private readonly ClipboardMonitor _monitor;
    private readonly HotkeyManager _hotkeys;
    private readonly PasteExecutor _pasteExecutor;
    private readonly NotifyIcon _trayIcon;
    private readonly MainForm _mainForm;
    private readonly QuickPickForm _quickPickForm;

    public TrayApplicationContext(string baseDir)
    {
        _baseDir = baseDir;
        _config = new ConfigManager(Path.Combine(baseDir, "config.ini"));
        // The language is set before any form or menu is built, so their captions are translated
        // from the start.
        Loc.SetLanguage(_config.Language);

        _history = new ClipboardHistoryManager(baseDir, _config);
        _monitor = new ClipboardMonitor(_history);
        _monitor.ItemCaptured += OnItemCaptured;

        var modifiers = HotkeyOptions.FromId(_config.HotkeyModifiers).Modifiers;
        _hotkeys = new HotkeyManager(modifiers);
        _pasteExecutor = new PasteExecutor(_monitor);

        _mainForm = new MainForm(_history, _pasteExecutor, _config, _hotkeys);
        _quickPickForm = new QuickPickForm(_history, _pasteExecutor);

        _hotkeys.QuickPickRequested += () =>
        {
            // The foreground window is captured before the picker appears, because showing the
            // picker changes which window is in front.
            var target = NativeMethods.GetForegroundWindow();
            _quickPickForm.ShowNearCursor(target);
        };

        _trayIcon = new NotifyIcon
        {
            Icon = IconFactory.CreateTrayIcon(),
            Visible = _config.ShowTrayIcon,
            Text = "CTRLVC"
        };
        // Only a left click opens the main form; the right click is left to the context menu.
        _trayIcon.Click += (_, e) =>
        {
            if (e is MouseEventArgs me && me.Button == MouseButtons.Left)
            {
                _mainForm.ShowFresh();
            }
        };

        _trayIcon.ContextMenuStrip = BuildContextMenu();
        UpdateTrayTooltip();
        // The tooltip refreshes on every history change and every language switch, while the menu
        // is rebuilt only on a language switch because its captions are translated once, when it
        // is built.
        _history.HistoryChanged += UpdateTrayTooltip;
        Loc.LanguageChanged += UpdateTrayTooltip;
        Loc.LanguageChanged += RebuildContextMenu;
    }

    private ContextMenuStrip BuildContextMenu()
    {
        var menu = new ContextMenuStrip();
        menu.Items.Add(Loc.T("tray.open"), null, (_, _) => _mainForm.ShowFresh());
        menu.Items.Add(Loc.T("tray.settings"), null, (_, _) =>
        {
            using var dlg = new SettingsForm(_config, _history, _hotkeys);
            dlg.ShowDialog();
        });
        menu.Items.Add(new ToolStripSeparator());

        // The pause item takes the monitor's current state each time the menu is built, so it
        // stays correct after a language rebuild.
        var pauseItem = new ToolStripMenuItem(Loc.T("tray.pause"))
        {
            CheckOnClick = true,
            Checked = _monitor.IsPaused
        };
        pauseItem.CheckedChanged += (_, _) => _monitor.IsPaused = pauseItem.Checked;
        menu.Items.Add(pauseItem);

        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add(Loc.T("tray.clear"), null, (_, _) =>
        {
            if (MessageBox.Show(Loc.T("confirm.clearHistory"), "CTRLVC",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                _history.ClearAll();
            }
        });

        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add(Loc.T("tray.exit"), null, (_, _) => ExitApplication());

        return menu;
    }

    private void UpdateTrayTooltip()
    {
        var tooltip = Loc.T("tray.tooltip", _history.Count, _history.MaxItems);
        // The tooltip is cut to 63 characters: for example, a 70-character translation keeps only
        // its first 63.
        _trayIcon.Text = tooltip.Length > 63 ? tooltip[..63] : tooltip;
    }

    private void OnItemCaptured(ClipboardHistoryManager.AddResult result, Models.ClipType type)
    {
        // Only the history-full-of-pinned result gives the user feedback; every other result is
        // silent here.
        if (result == ClipboardHistoryManager.AddResult.HistoryFullOfPinned)
        {
            _trayIcon.BalloonTipTitle = "CTRLVC";
            _trayIcon.BalloonTipText = Loc.T("tray.historyFull.text");
            _trayIcon.ShowBalloonTip(4000);
        }
    }

    private void ExitApplication()
    {
        // Hiding the icon first removes it from the notification area at once; the hotkeys and the
        // monitor are released before Application.Exit ends the message loop.
        _trayIcon.Visible = false;
        _hotkeys.Dispose();
        _monitor.Dispose();
        _trayIcon.Dispose();
        Application.Exit();
    }

    private void RebuildContextMenu()
    {
        // The new menu is attached before the old one is disposed, so the icon is never left
        // pointing at a disposed strip.
        var old = _trayIcon.ContextMenuStrip;
        _trayIcon.ContextMenuStrip = BuildContextMenu();
        old?.Dispose();
    }
}
