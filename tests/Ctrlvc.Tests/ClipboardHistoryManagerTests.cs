/*
 * Tests ClipboardHistoryManager directly, through files in a fresh data folder. Each test opens a
 * manager over that folder with a config.ini beside it. The tests check duplicates, capacity,
 * postponing, and what survives a reload from history.txt.
 */
using Ctrlvc.Core;
using Xunit;
using static Ctrlvc.Core.ClipboardHistoryManager;

namespace Ctrlvc.Tests;

public sealed class ClipboardHistoryManagerTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own empty folder.
    /// </summary>
    private readonly string _dir = Ui.NewDataFolder();

    private ClipboardHistoryManager Open(int maxItems = 200)
    {
        var config = new ConfigManager(Path.Combine(_dir, "config.ini")) { MaxItems = maxItems };
        return new ClipboardHistoryManager(_dir, config);
    }

    private static string[] Texts(IEnumerable<Ctrlvc.Models.ClipItem> items) => items.Select(i => i.Payload).ToArray();

    [Fact]
    public void A_recopy_moves_to_newest_while_a_pinned_duplicate_and_saving_turned_off_are_skipped()
    {
        var history = Open();
        history.AddText("a");
        history.AddText("b");
        // Copying the unpinned "a" again counts as Added and moves it to the front, so the history
        // still holds two items.
        Assert.Equal(AddResult.Added, history.AddText("a"));
        Assert.Equal(new[] { "a", "b" }, Texts(history.GetNewestFirst(10)));

        history.SetPinned(history.GetNewest()!.Id, true);
        Assert.Equal(AddResult.SkippedDuplicate, history.AddText("a"));

        var config = new ConfigManager(Path.Combine(_dir, "config.ini")) { SaveText = false };
        // A second manager over the same folder, with SaveText off, refuses "c", and the first
        // manager still counts 2.
        Assert.Equal(AddResult.SkippedDisabledByUser, new ClipboardHistoryManager(_dir, config).AddText("c"));
        Assert.Equal(2, history.Count);
    }

    [Fact]
    public void At_capacity_the_oldest_unpinned_item_goes_and_a_history_full_of_pins_refuses()
    {
        // With a capacity of 2 holding "pinned" and "old", adding "new" drops "old", the oldest
        // item that is not pinned.
        var history = Open(maxItems: 2);
        history.AddText("pinned");
        history.SetPinned(history.GetNewest()!.Id, true);
        history.AddText("old");
        Assert.Equal(AddResult.Added, history.AddText("new"));
        Assert.Equal(new[] { "pinned", "new" }, Texts(history.GetNewestFirst(10)));

        history.SetPinned(history.GetNewest()!.Id, true);
        // Once both items are pinned, none can be dropped, so the add is refused.
        Assert.Equal(AddResult.HistoryFullOfPinned, history.AddText("more"));
        Assert.Equal(2, history.Count);
    }

    [Fact]
    public void Postponed_items_leave_the_recent_and_pinned_lists()
    {
        var history = Open();
        history.AddText("pinned");
        var pinned = history.GetNewest()!.Id;
        history.SetPinned(pinned, true);
        history.AddText("plain");
        history.SetPostponed(pinned, true);
        history.SetPostponed(history.GetNewest()!.Id, true);

        // Both the pinned and the plain item leave the Recent and Pinned lists once postponed.
        Assert.Empty(history.GetNewestFirst(10));
        Assert.Empty(history.GetPinnedOrdered());
        Assert.Equal(new[] { "plain", "pinned" }, Texts(history.GetPostponedOrdered()));
    }

    [Fact]
    public void Pin_order_postponed_items_and_multiline_texts_survive_a_restart_a_corrupt_line_is_dropped_and_an_unreadable_file_stops_the_load()
    {
        var history = Open();
        foreach (var text in new[] { "one", "two\nlines", "three" })
        {
            history.AddText(text);
            history.SetPinned(history.GetNewest()!.Id, true);
        }
        // Pins are appended one, two, three, and moving three up gives one, three, two. Postponing
        // the first then leaves three, two, as the reload asserts.
        history.MovePinnedUp(history.GetNewest()!.Id);
        history.SetPostponed(history.GetPinnedOrdered()[0].Id, true);
        // Appends a line in the file's format whose payload is not Base64; the reload drops it, so
        // the count stays 3.
        File.AppendAllText(Path.Combine(_dir, "history.txt"), "[0000000099]|TEXT|not base64!\n");
        // With the file held open under FileShare.None, opening a manager throws IOException
        // instead of starting from an empty history.
        using (File.Open(Path.Combine(_dir, "history.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
            Assert.Throws<IOException>(() => Open());

        var reloaded = Open();
        Assert.Equal(3, reloaded.Count);
        Assert.Equal(new[] { "three", "two\nlines" }, Texts(reloaded.GetPinnedOrdered()));
        Assert.Equal(new[] { "one" }, Texts(reloaded.GetPostponedOrdered()));
    }
}
