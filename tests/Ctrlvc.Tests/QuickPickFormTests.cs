/*
 * Tests the quick picker against a real target form. Enter must paste the newest item into the
 * target's text box. With an empty history, Enter must do nothing, and Escape must hide the
 * picker.
 */
using System.Drawing;
using System.Windows.Forms;
using Ctrlvc.Core;
using Ctrlvc.UI;
using Xunit;

namespace Ctrlvc.Tests;

public sealed class QuickPickFormTests
{
    [Fact]
    public void Enter_pastes_the_newest_item_into_the_window_that_was_in_front()
    {
        var context = new TrayApplicationContext(Ui.NewDataFolder());
        // The form and text box stand in as the window that was in front, to receive the paste.
        using var target = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(40, 40), Size = new Size(300, 120) };
        var textBox = new TextBox { Dock = DockStyle.Fill, Multiline = true };
        target.Controls.Add(textBox);
        try
        {
            var history = Ui.Part<ClipboardHistoryManager>(context, "_history");
            history.AddText("older");
            history.AddText("newest\nline");
            target.Show();
            textBox.Focus();
            Ui.Pump(200);

            var quickPick = Ui.Part<QuickPickForm>(context, "_quickPickForm");
            quickPick.ShowNearCursor(target.Handle);
            Assert.True(Ui.PumpUntil(() => quickPick.Visible));
            // The newest item is preselected at index 0, so a single Enter picks it.
            Ui.Run("xdotool", "key Return");

            // Either line ending is accepted, because the pasted text may arrive with CRLF.
            Assert.True(Ui.PumpUntil(() => textBox.Text == "newest\r\nline" || textBox.Text == "newest\nline"), textBox.Text);
            Assert.False(quickPick.Visible);
            Ui.Pump(300);
            // The history order is unchanged, so the clipboard write made by the paste was not
            // captured again.
            Assert.Equal(new[] { "newest\nline", "older" }, history.GetNewestFirst(10).Select(i => i.Payload));
        }
        finally
        {
            Ui.Close(context);
        }
    }

    [Fact]
    public void With_an_empty_history_Enter_picks_nothing_and_Escape_hides_the_picker()
    {
        var context = new TrayApplicationContext(Ui.NewDataFolder());
        try
        {
            var quickPick = Ui.Part<QuickPickForm>(context, "_quickPickForm");
            // No target handle is needed, since nothing can be picked from an empty list.
            quickPick.ShowNearCursor(IntPtr.Zero);
            Assert.True(Ui.PumpUntil(() => quickPick.Visible));
            Ui.Run("xdotool", "key Return");
            Ui.Pump(300);
            // With no selection, Pick returns early and the picker stays open.
            Assert.True(quickPick.Visible);
            Ui.Run("xdotool", "key Escape");
            Assert.True(Ui.PumpUntil(() => !quickPick.Visible));
        }
        finally
        {
            Ui.Close(context);
        }
    }
}
