/*
 * Shows the clipboard history in three tab pages and rebuilds the selected page's rows from
 * ClipboardHistoryManager each time something changes. Each row button calls a history method. The
 * window listens for HistoryChanged and queues RefreshList only while it is visible; ShowFresh
 * covers the hidden case when the window opens again. _recentShown is the paging state for Recent
 * and is reset only by ShowFresh. The one ToolTip is cleared and filled again on each rebuild.
 * Every tab switch writes config.LastTab at once, and ShowFresh reads it back.
 */
using System.Drawing;
using System.Windows.Forms;
using Ctrlvc.Core;
using Ctrlvc.Models;

namespace Ctrlvc.UI;

/// <summary>
/// The history window: Recent copies, Pinned and Postponed tabs with a row of actions per item.
/// One instance serves the program's whole life; closing it only hides it.
/// </summary>
public sealed class MainForm : Form
{
    /// <summary>
    /// Paging step for Recent: each "show next" click raises _recentShown by this much.
    /// </summary>
    private const int PageSize = 100;
    /// <summary>The values of config.LastTab, in the order of the tabs.</summary>
    private static readonly string[] TabNames = { "Recent", "Pinned", "Postponed" };

    private readonly ClipboardHistoryManager _history;
    private readonly PasteExecutor _pasteExecutor;
    private readonly ConfigManager _config;
    private readonly HotkeyManager _hotkeys;
    private readonly TabControl _tabs;
    private readonly Label _countsLabel;
    private readonly Button _clearButton;
    private readonly Button _settingsButton;
    /// <summary>
    /// One ToolTip serves every rebuild, so RefreshList removes all its entries before adding new
    /// rows.
    /// </summary>
    private readonly ToolTip _toolTip = new();
    /// <summary>
    /// How many Recent rows are shown. It is reset in ShowFresh but not on a tab switch, so
    /// returning to Recent keeps the pages already opened.
    /// </summary>
    private int _recentShown = PageSize;

    public MainForm(ClipboardHistoryManager history, PasteExecutor pasteExecutor, ConfigManager config, HotkeyManager hotkeys)
    {
        _history = history;
        _pasteExecutor = pasteExecutor;
        _config = config;
        _hotkeys = hotkeys;

        Text = "CTRLVC";
        Width = 560;
        Height = 600;
        StartPosition = FormStartPosition.CenterScreen;

        _tabs = new TabControl { Dock = DockStyle.Fill };
        foreach (var name in TabNames)
            _tabs.TabPages.Add(new TabPage { Name = name });
        // This also runs when code sets SelectedIndex to a different tab, as ShowFresh does, so
        // that refresh is followed by ShowFresh's own RefreshList.
        _tabs.SelectedIndexChanged += (_, _) =>
        {
            _config.LastTab = TabNames[_tabs.SelectedIndex];
            _config.Save();
            RefreshList();
        };
        Controls.Add(_tabs);

        var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(6) };
        _countsLabel = new Label { AutoSize = true, Margin = new Padding(0, 8, 12, 0) };
        bottom.Controls.Add(_countsLabel);
        _clearButton = new Button { AutoSize = true };
        _clearButton.Click += (_, _) =>
        {
            if (MessageBox.Show(this, Loc.T("confirm.clearHistory"), "CTRLVC",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                // History is cleared only after the user confirms with OK; Cancel or closing the
                // box leaves it untouched.
                _history.ClearAll();
            }
        };
        bottom.Controls.Add(_clearButton);
        _settingsButton = new Button { AutoSize = true };
        _settingsButton.Click += (_, _) =>
        {
            // The settings dialog is modal and is disposed by using as soon as ShowDialog returns.
            using var dlg = new SettingsForm(_config, _history, _hotkeys);
            dlg.ShowDialog(this);
        };
        bottom.Controls.Add(_settingsButton);
        Controls.Add(bottom);

        FormClosing += (_, e) =>
        {
            // Only a user close becomes a hide. Any other reason, such as Application.Exit, lets
            // the form really close.
            if (e.CloseReason != CloseReason.UserClosing) return;
            e.Cancel = true;
            Hide();
        };
        // The rows are rebuilt after the click that changed the history has finished, since the
        // rebuild disposes the clicked button. A hidden window is rebuilt by ShowFresh instead.
        _history.HistoryChanged += () =>
        {
            if (Visible) BeginInvoke(new Action(RefreshList));
        };
        Loc.LanguageChanged += ApplyTexts;
        // Called once here so the texts and layout direction exist before the first show; later
        // language changes come through the event.
        ApplyTexts();
    }

    /// <summary>
    /// Shows the window from the first page of Recent copies, on the tab used last.
    /// </summary>
    public void ShowFresh()
    {
        _recentShown = PageSize;
        // An unknown or empty LastTab gives IndexOf -1, which Math.Max turns into 0, the Recent
        // tab.
        _tabs.SelectedIndex = Math.Max(Array.IndexOf(TabNames, _config.LastTab), 0);
        RefreshList();
        Show();
        Activate();
    }

    private void ApplyTexts()
    {
        RightToLeft = Loc.IsRightToLeft ? RightToLeft.Yes : RightToLeft.No;
        RightToLeftLayout = Loc.IsRightToLeft;
        _tabs.TabPages[0].Text = Loc.T("tabs.recent");
        _tabs.TabPages[1].Text = Loc.T("tabs.pinned");
        _tabs.TabPages[2].Text = Loc.T("tabs.postponed");
        _clearButton.Text = Loc.T("list.clearHistory");
        _settingsButton.Text = Loc.T("tray.settings");
        // A hidden window is not rebuilt here, because ShowFresh rebuilds it on the next show.
        if (Visible) RefreshList();
    }

    /// <summary>Rebuilds the rows of the selected tab and the counts.</summary>
    private void RefreshList()
    {
        var page = _tabs.SelectedTab;
        // Pinned and postponed lists are read on every tab, because the counts label needs their
        // sizes.
        var pinned = _history.GetPinnedOrdered();
        var postponed = _history.GetPostponedOrdered();
        // One item more than a page is read, to tell whether there is a next page.
        var recent = page.Name == "Recent" ? _history.GetNewestFirst(_recentShown + 1) : new();
        var items = page.Name switch
        {
            "Pinned" => pinned,
            "Postponed" => postponed,
            _ => recent.Take(_recentShown).ToList()
        };

        var list = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.TopDown,
            AutoScroll = true,
            WrapContents = false
        };
        _toolTip.RemoveAll();
        foreach (var item in items)
            list.Controls.Add(Row(item, page.Name));
        // Example: with _recentShown 100 and 101 items, recent holds 101, 100 rows are shown and
        // the button appears. After a click, 201 are asked for, 101 come back, and no button
        // follows.
        if (recent.Count > _recentShown)
        {
            var next = new Button { Text = Loc.T("list.showNext100"), AutoSize = true };
            next.Click += (_, _) =>
            {
                _recentShown += PageSize;
                // The rebuild is queued, because it disposes this very button while its click is
                // still running.
                BeginInvoke(new Action(RefreshList));
            };
            list.Controls.Add(next);
        }

        while (page.Controls.Count > 0) page.Controls[0].Dispose();
        // The page's old list was disposed just above, along with its rows, so each page holds
        // exactly one list, at Controls[0].
        page.Controls.Add(list);
        // The history count is shown against the MaxItems cap, then the pinned and postponed
        // totals.
        _countsLabel.Text = string.Join("   ",
            Loc.T("list.countHistory", _history.Count, _history.MaxItems),
            Loc.T("list.countPinned", pinned.Count),
            Loc.T("list.countPostponed", postponed.Count));
    }

    private Control Row(ClipItem item, string tab)
    {
        var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
        // Postponed rows offer only Return and Delete. Other rows offer a pin toggle, move up and
        // down on Pinned only, and then postpone.
        if (tab == "Postponed")
        {
            row.Controls.Add(RowButton(Loc.T("list.return"), "list.tooltip.return", () => _history.SetPostponed(item.Id, false)));
        }
        else
        {
            // A filled star marks a pinned item, and its button unpins; an empty star pins.
            row.Controls.Add(item.Pinned
                ? RowButton("★", "list.tooltip.unpin", () => _history.SetPinned(item.Id, false))
                : RowButton("☆", "list.tooltip.pin", () => _history.SetPinned(item.Id, true)));
            if (tab == "Pinned")
            {
                row.Controls.Add(RowButton("↑", "list.tooltip.moveUp", () => _history.MovePinnedUp(item.Id)));
                row.Controls.Add(RowButton("↓", "list.tooltip.moveDown", () => _history.MovePinnedDown(item.Id)));
            }
            row.Controls.Add(RowButton("◷", "list.tooltip.postpone", () => _history.SetPostponed(item.Id, true)));
        }
        row.Controls.Add(RowButton("✕", "list.tooltip.delete", () => _history.Delete(item.Id)));

        // A click on the text puts it back on the clipboard, ready to paste anywhere.
        var text = new Label
        {
            Cursor = Cursors.Hand,
            Text = item.Icon() + " " + item.DisplayText(),
            AutoSize = true,
            UseMnemonic = false,
            Margin = new Padding(6, 7, 0, 0)
        };
        // The copy goes through PasteExecutor, which notifies the monitor first, so this copy is
        // not captured as a new history item.
        text.Click += (_, _) => _pasteExecutor.Copy(item);
        // UseMnemonic is off above, so an ampersand in copied text shows as itself rather than
        // marking an access key.
        row.Controls.Add(text);
        return row;
    }

    private Button RowButton(string text, string tooltipKey, Action onClick)
    {
        // A minimum width of 28 keeps one-symbol buttons the same size, and a minimum height of 0
        // sets no minimum.
        var button = new Button { Text = text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, MinimumSize = new Size(28, 0) };
        button.Click += (_, _) => onClick();
        // The tooltip text is looked up when the row is built, and the tests find each row button
        // by this text.
        _toolTip.SetToolTip(button, Loc.T(tooltipKey));
        return button;
    }
}
