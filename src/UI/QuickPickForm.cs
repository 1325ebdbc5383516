using System.Drawing;
using System.Windows.Forms;
using Ctrlvc.Core;
using Ctrlvc.Models;

namespace Ctrlvc.UI;

/// <summary>
/// The picker that the global hotkey opens near the cursor: the newest items, of which the chosen
/// one is pasted into the window that was in front. One instance serves every hotkey press.
/// </summary>
public sealed class QuickPickForm : Form
{
    private const int ItemCount = 10;

    private readonly ClipboardHistoryManager _history;
    private readonly PasteExecutor _pasteExecutor;
    private readonly ListBox _list;
    private List<ClipItem> _items = new();
    private IntPtr _target;

    public QuickPickForm(ClipboardHistoryManager history, PasteExecutor pasteExecutor)
    {
        _history = history;
        _pasteExecutor = pasteExecutor;

        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        StartPosition = FormStartPosition.Manual;
        TopMost = true;
        ShowInTaskbar = false;
        Width = 360;
        Height = 240;

        _list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        _list.KeyDown += (_, e) =>
        {
            if (e.KeyCode == Keys.Enter) Pick();
            else if (e.KeyCode == Keys.Escape) Hide();
        };
        _list.MouseClick += (_, e) =>
        {
            if (_list.IndexFromPoint(e.Location) >= 0) Pick();
        };
        Controls.Add(_list);

        // Leaving the picker cancels it, as Escape does.
        Deactivate += (_, _) => Hide();
        FormClosing += (_, e) =>
        {
            if (e.CloseReason != CloseReason.UserClosing) return;
            e.Cancel = true;
            Hide();
        };
        Loc.LanguageChanged += ApplyTexts;
        ApplyTexts();
    }

    /// <summary>
    /// Lists the newest items and opens at the cursor, kept inside that screen's working area.
    /// </summary>
    /// <param name="target">The window the picked item is pasted into.</param>
    public void ShowNearCursor(IntPtr target)
    {
        _target = target;
        _items = _history.GetNewestFirst(ItemCount);
        _list.Items.Clear();
        foreach (var item in _items)
            _list.Items.Add(item.DisplayText());
        if (_items.Count > 0) _list.SelectedIndex = 0;

        var cursor = Cursor.Position;
        var area = Screen.FromPoint(cursor).WorkingArea;
        Location = new Point(
            Math.Max(area.Left, Math.Min(cursor.X, area.Right - Width)),
            Math.Max(area.Top, Math.Min(cursor.Y, area.Bottom - Height)));
        Show();
        Activate();
        _list.Focus();
    }

    /// <summary>
    /// Hides first, so the target window is in front again when the paste reaches it.
    /// </summary>
    private void Pick()
    {
        if (_list.SelectedIndex < 0) return;
        var item = _items[_list.SelectedIndex];
        Hide();
        _pasteExecutor.PasteInto(item, _target);
    }

    private void ApplyTexts()
    {
        Text = Loc.T("quickpick.title");
        RightToLeft = Loc.IsRightToLeft ? RightToLeft.Yes : RightToLeft.No;
        RightToLeftLayout = Loc.IsRightToLeft;
    }
}
