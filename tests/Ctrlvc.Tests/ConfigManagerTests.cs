/*
 * Tests how ConfigManager reads config.ini: defaults on a first run, boolean parsing, the MaxItems
 * range, bad numbers and sections.
 */
using Ctrlvc.Core;
using Xunit;

namespace Ctrlvc.Tests;

public sealed class ConfigManagerTests
{
    private readonly string _path = Path.Combine(Ui.NewDataFolder(), "config.ini");

    [Fact]
    public void A_first_run_writes_the_defaults()
    {
        // The first instance creates the file, and the second reads back what it wrote.
        new ConfigManager(_path);
        var reread = new ConfigManager(_path);
        Assert.True(File.Exists(_path));
        Assert.True(reread.SaveText && reread.ShowTrayIcon && reread.ShowPinnedInRecent && !reread.StartWithWindows);
        Assert.Equal((200, "Recent", "CtrlShift", "en"), (reread.MaxItems, reread.LastTab, reread.HotkeyModifiers, reread.Language));
    }

    [Fact]
    public void Only_1_is_true_MaxItems_stays_within_1_to_200_a_bad_number_keeps_the_last_value_and_keys_count_in_their_own_section()
    {
        // Example: ShowTrayIcon=true is not "1", so it reads false. SaveText=0 under General does
        // not count, so Clipboard's SaveText=1 wins. MaxItems=500 gives 200. LastID=x keeps the 41
        // before it.
        File.WriteAllText(_path, string.Join("\n",
            "[General]", "ShowTrayIcon=true", "SaveText=0",
            "[Clipboard]", "; a comment", "SaveText=1",
            "[History]", "MaxItems=500", "LastID=41", "LastID=x", "Language=ar"));
        var config = new ConfigManager(_path);
        Assert.False(config.ShowTrayIcon);
        Assert.True(config.SaveText);
        Assert.Equal(200, config.MaxItems);
        Assert.Equal(41, config.LastId);
        Assert.Equal("ar", config.Language);

        // A MaxItems of 0, outside 1 to 200, also gives 200.
        File.WriteAllText(_path, "[History]\nMaxItems=0\n");
        Assert.Equal(200, new ConfigManager(_path).MaxItems);
    }
}
