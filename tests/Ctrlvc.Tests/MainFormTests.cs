/*
 * Drives MainForm through the tray context's "Open history" menu item and clicks its real row
 * buttons. Because rebuilds are queued with BeginInvoke, each check pumps until the rows match.
 * The second test pages Recent with 101 items.
 */
using System.Drawing;
using System.Windows.Forms;
using Ctrlvc.Core;
using Ctrlvc.UI;
using Xunit;

namespace Ctrlvc.Tests;

public sealed class MainFormTests
{
    [Fact]
    public void Its_buttons_pin_move_postpone_return_and_delete_and_a_click_on_a_text_copies_it()
    {
        var dir = Ui.NewDataFolder();
        var context = new TrayApplicationContext(dir);
        try
        {
            var history = Ui.Part<ClipboardHistoryManager>(context, "_history");
            foreach (var text in new[] { "a", "b", "c" }) history.AddText(text);
            Ui.MenuItem(context, "Open history").PerformClick();
            var main = Ui.Part<MainForm>(context, "_mainForm");
            var tabs = Ui.Part<TabControl>(main, "_tabs");
            var toolTip = Ui.Part<ToolTip>(main, "_toolTip");
            Assert.True(main.Visible);

            // Each tab page holds one list panel whose child panels are the rows.
            IEnumerable<Control> Rows() => tabs.SelectedTab.Controls[0].Controls.OfType<FlowLayoutPanel>();
            // A label reads icon, space, text, so splitting at the first space drops the icon.
            string TextOf(Control row) => row.Controls.OfType<Label>().Single().Text.Split(new[] { ' ' }, 2)[1];
            void Shows(params string[] texts) => Assert.True(Ui.PumpUntil(() => Rows().Select(TextOf).SequenceEqual(texts)));
            // Each button is found by its tooltip text, since several buttons show only a symbol.
            void Press(string text, string tooltipKey) => Rows().Single(r => TextOf(r) == text).Controls.OfType<Button>()
                .Single(b => toolTip.GetToolTip(b) == Loc.T(tooltipKey)).PerformClick();

            Shows("c", "b", "a");
            Press("a", "list.tooltip.pin");
            // Pinned items lead Recent, so pinning "a" moves it to the top.
            Shows("a", "c", "b");
            Press("b", "list.tooltip.pin");
            tabs.SelectedIndex = 1;
            Shows("a", "b");
            Press("a", "list.tooltip.moveDown");
            Shows("b", "a");
            Assert.Equal(new[] { "b", "a" }, history.GetPinnedOrdered().Select(i => i.Payload));

            Press("b", "list.tooltip.postpone");
            // Postponing "b" removes it from the Pinned tab.
            Shows("a");
            tabs.SelectedIndex = 2;
            Shows("b");
            // The tab switch wrote LastTab to config.ini at once.
            Assert.Contains("LastTab=Postponed", File.ReadAllText(Path.Combine(dir, "config.ini")));
            Press("b", "list.tooltip.return");
            Shows();
            tabs.SelectedIndex = 0;
            // Returning "b" brings it back as a pin, so Recent shows the pins in their order, b
            // then a, and then c.
            Shows("b", "a", "c");

            // Clicking a text copies it, and the program does not capture its own copy.
            var newestId = history.GetNewest()!.Id;
            var label = Rows().Single(r => TextOf(r) == "c").Controls.OfType<Label>().Single();
            var point = label.PointToScreen(new Point(label.Width / 2, label.Height / 2));
            // A real mouse click through xdotool fires the label's Click handler.
            Ui.Run("xdotool", $"mousemove {point.X} {point.Y} click 1");
            Assert.True(Ui.PumpUntil(() => Clipboard.GetText() == "c"));
            Ui.Pump(300);
            // An unchanged newest ID shows that the program did not capture its own copy.
            Assert.Equal(newestId, history.GetNewest()!.Id);

            Press("a", "list.tooltip.delete");
            Shows("b", "c");
            Assert.Equal(2, history.Count);
        }
        finally
        {
            Ui.Close(context);
        }
    }

    [Fact]
    public void Recent_copies_show_a_hundred_at_a_time_and_the_next_hundred_on_request()
    {
        var context = new TrayApplicationContext(Ui.NewDataFolder());
        try
        {
            var history = Ui.Part<ClipboardHistoryManager>(context, "_history");
            for (var i = 0; i < 101; i++) history.AddText("text " + i);
            Ui.MenuItem(context, "Open history").PerformClick();
            var tabs = Ui.Part<TabControl>(Ui.Part<MainForm>(context, "_mainForm"), "_tabs");
            Control List() => tabs.SelectedTab.Controls[0];

            // 101 items give 100 rows and a "Show next 100" button.
            Assert.Equal(100, List().Controls.OfType<FlowLayoutPanel>().Count());
            List().Controls.OfType<Button>().Single(b => b.Text == "Show next 100").PerformClick();
            Assert.True(Ui.PumpUntil(() => List().Controls.OfType<FlowLayoutPanel>().Count() == 101));
            // Once all 101 rows are shown, no paging button remains.
            Assert.Empty(List().Controls.OfType<Button>());
        }
        finally
        {
            Ui.Close(context);
        }
    }
}
